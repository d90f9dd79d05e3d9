/*
 * Tracks browser sessions keyed by a GUID carried in an "id" cookie. GetSession(context) creates
 * one shared SessionList on first use, looks up the cookie's id in it, and creates and registers a
 * new Session when nothing matches. Every successful lookup refreshes that session's lastChecked
 * time. SessionList guards its list by locking the list object. A background thread waits on a
 * separate lock object and removes idle sessions each time its wait times out. RemoveAllSessions
 * empties the list and stops that thread. CurrentSession is a per-thread slot, separate from the
 * list.
 */
namespace DBServerLibrary.Server {
    using System;
    using System.Collections.Generic;
    using System.ServiceModel.Web;
    using System.Net;
    using System.Web;
    using System.Threading;

    public class Session {
        /// <summary>
        /// Session store plus its expiry thread. Every list access takes the Monitor on the list
        /// itself.
        /// </summary>
        public class SessionList {

            public static long secondFactor = TimeSpan.TicksPerSecond;
            /// <summary>
            /// The sessionTimeout setting is in seconds. Its default of 300 gives a 5-minute idle
            /// limit and also sets the sweep interval.
            /// </summary>
            static TimeSpan sessionLength = new TimeSpan(DBServerSettings.Default.sessionTimeout * secondFactor);

            bool quit = false;
            static readonly object listLock = new Object();

            Thread cleanThread;

            protected List<Session> list {
                get;
                private set;
            }

            public int Count {
                get {
                    var count = 0;
                    if (list != null) {
						bool isLocked = false;
                        try {
                            Monitor.Enter(list, ref isLocked);
                            count = list.Count;
                        } finally {
                            if (isLocked) {
                                Monitor.Exit(list);
                            }
                        }
                    }
                    return count;
                }
            }

            public SessionList() {
                list = new List<Session>();
                cleanThread = new Thread(Clean);
                cleanThread.IsBackground = true;
                cleanThread.Start();
            }

            /// <summary>
            /// Monitor.Wait returns false only on timeout, so a sweep runs every sessionLength
            /// unless the thread is pulsed. Because sweeps and idle limit share one length, a
            /// session can stay up to almost two lengths. For example, idle from 1 s before a sweep
            /// at 300 s, it is removed at the 600 s sweep.
            /// </summary>
            void Clean() {
				bool isLocked = false;
                try {
					Monitor.Enter(listLock, ref isLocked);
                    while (!quit) {
                        if (!Monitor.Wait(listLock, sessionLength)) {
                            CleanList();
                        }
                    }
                } finally {
					if(isLocked){
						Monitor.Exit(listLock);
					}
                }
            }

            /// <summary>
            /// Removes sessions whose lastChecked is older than sessionLength.
            /// </summary>
            public void CleanList() {
                List<Session> destroy;
                if (list != null) {
					bool isLocked = false;
                    try {
                        Monitor.Enter(list, ref isLocked);
                        destroy = new List<Session>();

                        foreach (var s in list) {
                            if (DateTime.Now - s.lastChecked > sessionLength) {
                                destroy.Add(s);
                            }
                        }
                        // Removal happens after the loop, because changing a List while iterating
                        // it throws.
                        foreach (var s in destroy) {
                            list.Remove(s);
                        }
                    } finally {
                        if (isLocked) {
                            Monitor.Exit(list);
                        }
                    }
                }
            }

            /// <summary>
            /// Takes listLock so the sweep thread is waiting, not sweeping. It then clears the
            /// list, sets quit and pulses the thread awake.
            /// </summary>
            public bool RemoveAllSessions() {
                List<Session> destroy;
				bool removeLocked = false;
				bool isLocked = false;
				try{
					Monitor.Enter(listLock, ref removeLocked);
					try {
						Monitor.Enter(list, ref isLocked);
						destroy = new List<Session>();

						foreach (var s in list) {
							destroy.Add(s);
						}
						foreach (var s in destroy) {
							list.Remove(s);
						}
					} finally {
						if (isLocked) {
							Monitor.Exit(list);
						}
					}

					quit = true;
					Monitor.Pulse(listLock);
				} finally{
					if(removeLocked){
						Monitor.Exit(listLock);						
					}
				}

                // The join comes after listLock is released, since the woken thread must take that
                // lock back before it can leave Wait and exit.
                if (cleanThread != null) {
                    cleanThread.Join();
                }
                return true;
            }

            public int AddSession(Session session) {
                var count = 0;
				bool isLocked = false;
                try {
                    Monitor.Enter(list, ref isLocked);
                    list.Add(session);
                    count = list.Count;
                } finally {
                    if (isLocked) {
                        Monitor.Exit(list);
                    }
                }

                return count;
            }

            /// <summary>
            /// Returns the count after removal. An unknown id removes nothing and leaves the count
            /// unchanged; with duplicate ids the last match is removed.
            /// </summary>
            public int RemoveSession(string id) {
                var count = 0;
                Session target;
				bool isLocked = false;
				try {
                    Monitor.Enter(list, ref isLocked);
                    target = null;
                    foreach (var session in list) {
                        if (session.Id.ToString() == id) {
                            target = session;
                        }
                    }
                    list.Remove(target);
                    count = list.Count;
                } finally {
                    if (isLocked) {
                        Monitor.Exit(list);
                    }
                }

                return count;
            }

            public Session GetSession(string id) {
                // An empty id returns null without locking.
                if (id.Length > 0) {
					bool isLocked = false;
                    try {
                        Monitor.Enter(list, ref isLocked);
                        foreach (var session in list) {
                            if (session.Id.ToString() == id) {
                                // A lookup counts as activity, so a session in use is never swept.
                                session.Update();
                                return session;
                            }
                        }
                    } finally {
                        if (isLocked) {
                            Monitor.Exit(list);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Set at creation and by Update. CleanList compares it with DateTime.Now.
        /// </summary>
        public DateTime lastChecked = DateTime.Now;

        private static SessionList sessionList = null;
        private static readonly object sessionListLock = new Object();
        private static ThreadLocal<Session> currentSession = new ThreadLocal<Session>();

        protected Session(WebOperationContext context) {
            Id = Guid.NewGuid();
            Properties = new Dictionary<string, object>();
            Properties.Add("agent", context.IncomingRequest.UserAgent);
        }

        protected Session(WebOperationContext context, string guid) {
            Guid id;
            if (Guid.TryParse(guid, out id)) {
                Id = id;
            } else {
                Id = Guid.NewGuid();
            }
            Properties = new Dictionary<string, object>();
            Properties.Add("agent", context.IncomingRequest.UserAgent);
        }

        public void Update() {
            lastChecked = DateTime.Now;
        }

        public Guid Id {
            get;
            private set;
        }

        public Dictionary<string, object> Properties {
            get;
            private set;
        }

        /// <summary>
        /// Each thread sees the session it set itself; reading before any set gives null.
        /// </summary>
        public static Session CurrentSession {
            get {
                return currentSession.Value;
            }
            set {
                currentSession.Value = value;
            }
        }

        /// <summary>
        /// Only the first cookie named "id", in any case, is used. Pairs that do not split into
        /// exactly two parts on '=' are skipped. On the very first call the list is only created,
        /// so a new session is always made.
        /// </summary>
        public static Session GetSession(WebOperationContext context) {

            Session result = null;

            if (sessionList != null) {
                string cookies = context.IncomingRequest.Headers[HttpRequestHeader.Cookie];
                if (cookies != null) {
                    var identifier = "";
                    var listOfCookies = cookies.Split(';');
                    foreach (var cookie in listOfCookies) {
                        var pair = cookie.Split('=');
                        if (pair.Length == 2) {
                            var key = HttpUtility.UrlDecode(pair[0]).Trim();
                            if (key.ToLower() == "id") {
                                identifier = HttpUtility.UrlDecode(pair[1]).Trim();
                                break;
                            }
                        }
                    }

                    if (identifier.Length > 0) {
                        result = sessionList.GetSession(identifier);
                    }
                }
            } else {
                // Checked again under the lock so two threads cannot each create a list.
                lock (sessionListLock) {
                    if (sessionList == null) {
                        sessionList = new SessionList();
                    }
                }
            }

            // A missing cookie, an unknown id or an expired session all lead to a fresh session
            // with a new GUID.
            if (result == null) {
                result = new Session(context);
                sessionList.AddSession(result);
            }
            return result;
        }

        public static bool RemoveSession(string id) {
            // Count is read before the removal. With 5 sessions, a removal leaving 4 gives 5 == 4
            // + 1, which is true; an unknown id gives false.
            return sessionList.Count == (sessionList.RemoveSession(id) + 1);
        }

        public static bool RemoveAllSessions() {
            var result = false;
            if (sessionList != null) {
                result = sessionList.RemoveAllSessions();
            }
            return result;
        }

    }
}
