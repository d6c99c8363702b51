#!/usr/bin/env python3
"""STAND-IN for the update server and the statistics server, on 127.0.0.1 only.

GET serves files from FOLDER, POST answers 200, and every request is appended to LOG.
usage: server.py FOLDER LOG PORTFILE  (binds a free port and writes its number to PORTFILE)
"""
import http.server
import os
import sys

folder, log, portfile = sys.argv[1:4]


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=folder, **kwargs)

    def log_message(self, format, *args):
        with open(log, 'a') as f:
            f.write('%s %s\n' % (self.address_string(), format % args))

    def do_POST(self):
        self.rfile.read(int(self.headers.get('Content-Length') or 0))
        self.send_response(200)
        self.send_header('Content-Length', '0')
        self.end_headers()


server = http.server.ThreadingHTTPServer(('127.0.0.1', 0), Handler)
with open(portfile + '.tmp', 'w') as f:
    f.write(str(server.server_address[1]))
os.replace(portfile + '.tmp', portfile)
server.serve_forever()
