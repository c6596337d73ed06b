#!/usr/bin/env python3
"""Stand-in for the PDV backend, an outside server: answers GET /api/parametrosGenerales/serverState
with 200 and a small JSON body, and 404 to anything else. Usage: python3 stubs/backendpdv.py [port]
(default 8080, on 127.0.0.1)."""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        found = self.path.split("?")[0] == "/api/parametrosGenerales/serverState"
        body = json.dumps({"status": "ok"} if found else {"error": "not found"}).encode()
        self.send_response(200 if found else 404)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
