#!/usr/bin/env python3
"""Stand-in for the rank service that the alexa plug-in (XMLSPlus) asks
(http://data.alexa.com/data?cli=10&dat=snba&url=SITE), which cannot be reached from here.

A small HTTP server on 127.0.0.1 that the plug-in reaches as its proxy (http_proxy=http://127.0.0.1:PORT),
so the plug-in keeps its address. It answers every request with the service's XML, the site's rank taken
from a data file of its own (rank_data.txt: one "site rank" pair a line); a site not in the file gets an
answer without a REACH element.

usage: python3 rank_server.py [port] [data file]
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18080
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "rank_data.txt")


def load_ranks(path):
    ranks = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            parts = line.split()
            if len(parts) == 2:
                ranks[parts[0].lower()] = parts[1]
    return ranks


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query)
        site = query.get("url", [""])[0].lower().rstrip("/")
        if site.startswith("www."):
            site = site[4:]
        rank = load_ranks(DATA).get(site)
        body = '<?xml version="1.0" encoding="UTF-8"?>\r\n<ALEXA VER="0.9" URL="%s/" HOME="0" AID="=">' % site
        if rank is not None:
            body += '<SD><POPULARITY URL="%s/" TEXT="%s"/><REACH RANK="%s"/></SD>' % (site, rank, rank)
        body += "</ALEXA>"
        data = body.encode("utf-8")
        self.send_response(200, "OK")
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
