#!/usr/bin/env python3
"""STAND-IN for the ELVAZO host's internal web server and sign-on service, which can't be had here.

Serves the files of files/ under /<library>/ for every library (autodiscover.xml, menu/<USER>.xml falling back
to menu/DEFAULT.xml, resources/: blank placeholder icons and images), and answers a token request
(POST /token, form field user) with a fresh token for a named user, refusing an empty one.
Usage: server.py [address] [port]   (default 127.0.0.1 8310)
"""
import os
import sys
import uuid
from http.server import HTTPServer, SimpleHTTPRequestHandler
from urllib.parse import parse_qs, unquote, urlparse

FILES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "files")


class Handler(SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=FILES, **kwargs)

    def translate_path(self, path):
        parts = unquote(urlparse(path).path).strip("/").split("/")[1:]
        file = os.path.join(FILES, *parts) if parts else FILES
        if parts[:1] == ["menu"] and not os.path.exists(file):
            file = os.path.join(FILES, "menu", "DEFAULT.xml")
        return file

    def do_POST(self):
        if urlparse(self.path).path != "/token":
            self.send_error(404)
            return
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"))
        user = form.get("user", [""])[0].strip()
        status, body = (200, uuid.uuid4().hex) if user else (401, "Anmeldung abgelehnt: kein Benutzer angegeben.")
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    address = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1"
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8310
    HTTPServer((address, port), Handler).serve_forever()
