/* Stand-in for HttpAccess.dll, the Windows-only native helper that grants HTTP.sys URL permissions.
   Linux has no HTTP.sys, so there is nothing to grant: each call succeeds and returns 0. */
typedef unsigned short wchar16;

int ApplyHttpServerPermissions(const wchar16 *url, int port) { return 0; }

int RemoveHttpServerPermissions(const wchar16 *url, int port) { return 0; }

int ApplySecureHttpServerPermissions(const wchar16 *url, int port, const wchar16 *appid, const wchar16 *thumbprint) { return 0; }

int RemoveSecureHttpServerPermissions(const wchar16 *url, int port, const wchar16 *appid, const wchar16 *thumbprint) { return 0; }
