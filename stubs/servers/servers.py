#!/usr/bin/env python3
"""Replacements for the servers the program downloads from, run on this machine.

  python3 stubs/servers/servers.py [PORT [ROOT]]     (PORT 8765, ROOT = this folder)

- Files: ROOT/www is served as it is, with Last-Modified and If-Modified-Since (304):
  the calendar host (/calendars/SolarWalk2/v6/events.txt, eventTypes.txt, categories.txt),
  the satellites host (/satellites/<category>.json) and the infographics CDN
  (/Infographics/version.txt, /Infographics/<ver>/<lang>/<tag>@<scale>.zip).
- Couch views: /<db>/_design/<design>/_view/<view>?start_key=..&end_key=.. runs the view's map
  over the documents stored in ROOT/couch/<db>.json and returns the rows whose keys lie in the
  range, in couch key order: {"total_rows", "offset", "rows": [{"id", "key", "value"}]}.
"""
import json, math, os, sys, urllib.parse
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer


def by_jd(doc):
    """ephemeris/by_jd: one row per element set, keyed by [day number, object id]."""
    for elements in doc.get("elements", []):
        yield [math.floor(elements["JD"]), doc["spk_id"]], {"_id": doc["_id"], "elements": elements}


def by_name(doc):
    """objects/by_name: the object's description, keyed by its name."""
    yield doc["name"], {k: v for k, v in doc.items() if k != "elements"}


VIEWS = {("ephemeris", "by_jd"): by_jd, ("objects", "by_name"): by_name}


def collate(key):
    """Couch key order: null < false < true < numbers < strings < arrays < objects; arrays by element."""
    if key is None or isinstance(key, bool):
        return (0 if key is None else 1 + key,)
    if isinstance(key, (int, float)):
        return (3, key)
    if isinstance(key, str):
        return (4, key)
    if isinstance(key, list):
        return (5, tuple(collate(k) for k in key))
    return (6, tuple((collate(k), collate(v)) for k, v in key.items()))


class Handler(SimpleHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        if len(parts) == 5 and parts[1] == "_design" and parts[3] == "_view":
            return self.view(parts[0], parts[2], parts[4], urllib.parse.parse_qs(url.query))
        return super().do_GET()

    def view(self, db, design, name, query):
        path = os.path.join(self.root, "couch", db + ".json")
        view = VIEWS.get((design, name))
        if view is None or not os.path.isfile(path):
            return self.send_error(404, "not_found")
        try:
            start, end = (collate(json.loads(query[k][0])) if k in query else None for k in ("start_key", "end_key"))
        except ValueError:
            return self.send_error(400, "bad_request")
        with open(path, encoding="utf-8") as f:
            docs = json.load(f)
        rows = [{"id": doc["_id"], "key": key, "value": value} for doc in docs for key, value in view(doc)]
        rows.sort(key=lambda row: (collate(row["key"]), row["id"]))
        before = [r for r in rows if start is not None and collate(r["key"]) < start]
        found = [r for r in rows[len(before):] if end is None or collate(r["key"]) <= end]
        body = json.dumps({"total_rows": len(rows), "offset": len(before), "rows": found}).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    root = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.dirname(os.path.abspath(__file__)))
    Handler.root = root
    server = ThreadingHTTPServer(("127.0.0.1", port), partial(Handler, directory=os.path.join(root, "www")))
    print("serving %s on http://localhost:%d" % (root, server.server_address[1]), flush=True)
    server.serve_forever()
