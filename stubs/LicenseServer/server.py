#!/usr/bin/env python3
"""Stand-in for QuavaVex's licensing server. It ALWAYS REFUSES.

Every sign-in, licence-availability, licence-consumption and job/folder report request is answered
with the program's ApiResponse JSON, Success=false and a Message saying why; it never hands out a
token or a licence. Only GET / answers 200 (plain text), so that Start's internet check
(InternetCheckUrl in src/App.config) can reach a page on this machine.
Listens on 127.0.0.1 only: python3 stubs/LicenseServer/server.py [port]   (default 5080)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# path prefix (lower case) -> (HTTP status, message). The program takes a Message containing
# "success" as a grant, so no message here may contain that word.
REFUSALS = [
    ("/api/auth/", 401, "Sign-in refused: this licensing server is a stand-in and accepts no account."),
    ("/api/licenseconsumption/available", 403, "No licenses available: this licensing server is a stand-in and grants none."),
    ("/api/licenseconsumption/consume", 403, "License consumption refused: this licensing server is a stand-in and grants no license."),
    ("/api/migrator/upsert", 403, "Report refused: this licensing server is a stand-in and records nothing."),
]


class Handler(BaseHTTPRequestHandler):
    def answer(self):
        length = int(self.headers.get("Content-Length") or 0)
        if length:
            self.rfile.read(length)
        path = self.path.split("?", 1)[0].lower()
        if path == "/" and self.command in ("GET", "HEAD"):
            self.send(200, "text/plain", b"QuavaVex licensing server stand-in: it refuses every request.\n")
            return
        status, message = 404, "Unknown endpoint: this licensing server is a stand-in and refuses every request."
        for prefix, code, text in REFUSALS:
            if path.startswith(prefix):
                status, message = code, text
                break
        body = {"Success": False, "Message": message,
                "Data": [] if path.startswith("/api/licenseconsumption/available") else None,
                "Errors": [{"PropertyName": "", "ErrorMessage": message}]}
        self.send(status, "application/json; charset=utf-8", json.dumps(body).encode("utf-8"))

    def send(self, status, content_type, data):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = do_HEAD = answer


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5080
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"Licensing server stand-in (always refuses) on http://127.0.0.1:{port}/", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
