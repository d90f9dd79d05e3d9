/*
 * Holds one parsed multipart section. Form fields fill FieldName and FieldValue. File sections
 * also fill FileName, ContentType and the raw bytes in Binary.
 */
namespace DBServerLibrary.Processors {
    public class Part {
        /// <summary>
        /// The content type stays "text/plain" unless the section has its own Content-Type line.
        /// </summary>
        public Part() {
            ContentType = "text/plain";
        }
        public string FieldName {
            get;
            set;
        }

        public string FieldValue {
            get;
            set;
        }

        public string ContentType {
            get;
            set;
        }

        public string FileName {
            get;
            set;
        }

        public string ContentDisposition {
            get;
            set;
        }

        public string ContentTransferEncoding {
            get;
            set;
        }

        public byte[] Binary {
            get;
            set;
        }       
    }
}
