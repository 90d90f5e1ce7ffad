#!/usr/bin/env python3
"""Stand-in for the Meson mobile sync web service (the maker's own server, which can't be had here).

It answers what FenreBex's SyncClass asks: config lists (action=cl) and account lists (action=al) as XML,
install results (action=hi) and photos (POST action=imgupload), with the service's error codes.
Its data is data.json beside it (read on every request); what is uploaded goes into the uploads folder.

    python3 syncserver.py [port] [--data FILE] [--uploads DIR]

The port defaults to the one that src/App.config's SyncURL names.
"""
import argparse, base64, json, os, re, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qsl
from xml.sax.saxutils import quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))
ERRORS = {  # as SyncClass.LookupMobileSyncErr describes them
    "e3": "SiteID, login, password are required.", "e5": "Access Denied - invalid login credentials.",
    "e6": "Empty Resultset.", "e7": "Timestamp (ts) argument is required.", "e8": "Invalid Action value.",
    "e9": "No Row to Update Status, UniqueID invalid.", "ea": "Image is empty.", "ec": "Invalid SiteID.",
    "ee": "Duplicate Image Filename.",
}
lock = threading.Lock()


def default_port():
    with open(os.path.join(HERE, "..", "..", "src", "App.config")) as f:
        return int(re.search(r'key="SyncURL" value="http://[^:/"]+:(\d+)', f.read()).group(1))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.answer(dict(parse_qsl(urlsplit(self.path).query, keep_blank_values=True)))

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii")
        self.answer(dict(parse_qsl(body, keep_blank_values=True)))

    def answer(self, args):
        with open(self.server.data_file) as f:
            data = json.load(f)
        action = args.get("action", "")
        err = self.auth_error(args, data)
        if err:
            reply = self.error(action, err)
        elif action in ("cl", "al"):
            reply = self.list_rows(action, args, data)
        elif action == "hi":
            reply = self.record_install(args, data)
        elif action == "imgupload":
            reply = self.store_image(args)
        else:
            reply = self.error(action, "e8")
        raw = reply.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml" if reply.startswith("<") else "text/plain")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    @staticmethod
    def auth_error(args, data):
        if not all(args.get(k) for k in ("siteid", "login", "password")):
            return "e3"
        if args["siteid"] != data["siteid"]:
            return "ec"
        if args["login"] != data["login"] or args["password"] != data["password"]:
            return "e5"
        return None

    @staticmethod
    def error(action, code):
        if action in ("cl", "al"):
            return '<?xml version="1.0"?><mobilesync><errcode descr=%s>%s</errcode></mobilesync>' % (quoteattr(ERRORS[code]), code)
        return "!%s %s" % (code, ERRORS[code])

    def list_rows(self, action, args, data):
        if not args.get("ts"):
            return self.error(action, "e7")
        table, key = ("config", "configid") if action == "cl" else ("account", "sectionid")
        rows = [r for r in data[table] if str(r[key]) == args.get("arg1") and r["stamp_updated"] > args["ts"]]
        if not rows:
            return self.error(action, "e6")
        items = ("<%s %s>%d</%s>" % (table, " ".join("%s=%s" % (k, quoteattr(str(v))) for k, v in r.items() if k != "uniqueid"),
                                     r["uniqueid"], table) for r in rows)
        return '<?xml version="1.0"?><mobilesync>%s</mobilesync>' % "".join(items)

    def record_install(self, args, data):
        if not any(str(a["uniqueid"]) == args.get("ID") for a in data["account"]):
            return self.error("hi", "e9")
        record = {k: v for k, v in args.items() if k not in ("siteid", "login", "password")}
        record["received"] = time.strftime("%Y-%m-%d %H:%M:%S")
        with lock, open(os.path.join(self.server.uploads, "installs.jsonl"), "a") as f:
            f.write(json.dumps(record) + "\n")
        return "hi: #%s recorded" % args["ID"]

    def store_image(self, args):
        image = base64.b64decode(args.get("image", ""))
        if not image:
            return self.error("imgupload", "ea")
        path = os.path.join(self.server.uploads, os.path.basename(args.get("imageFN", "")))
        with lock:
            if os.path.exists(path):
                return self.error("imgupload", "ee")
            with open(path, "wb") as f:
                f.write(image)
        return "OK %s stored for account %s" % (os.path.basename(path), args.get("accountid", ""))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("port", nargs="?", type=int, default=None)
    parser.add_argument("--data", default=os.path.join(HERE, "data.json"))
    parser.add_argument("--uploads", default=os.path.join(HERE, "uploads"))
    opts = parser.parse_args()
    os.makedirs(opts.uploads, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", opts.port or default_port()), Handler)
    server.data_file, server.uploads = opts.data, opts.uploads
    print("Meson sync stand-in on http://localhost:%d/" % server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
