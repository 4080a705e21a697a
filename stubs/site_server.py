#!/usr/bin/env python3
"""Stand-in for the video site's API and media hosts (python3 standard library only).

Serves the site's API, comment lists, media and stats page from a folder of media files:
  DIR/<aid>/title.txt, DIR/<aid>/<page>/part.txt, stream files (*.flv / *.mp4, several = segments
  in name order), an optional audio file (*.m4a / *.mp3) and an optional danmaku.xml.
Usage: python3 stubs/site_server.py --port PORT --root DIR
"""
import argparse, json, os, re
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlparse, parse_qs, quote, unquote

ROOT = "."


def read(path, default=""):
    try:
        with open(path, encoding="utf-8") as f:
            return f.read().strip()
    except OSError:
        return default


def cid_of(aid, page):
    return aid * 100 + page


def pages_of(aid):
    folder = os.path.join(ROOT, str(aid))
    return sorted(int(p) for p in os.listdir(folder) if p.isdigit()) if os.path.isdir(folder) else []


def files_of(aid, page, exts):
    folder = os.path.join(ROOT, str(aid), str(page))
    return sorted(f for f in os.listdir(folder) if os.path.splitext(f)[1].lower() in exts)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def handle(self):
        try:
            super().handle()
        except (BrokenPipeError, ConnectionResetError):
            pass

    def send_body(self, code, body, ctype):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_json(self, obj):
        self.send_body(200, json.dumps(obj, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8")

    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        try:
            if url.path == "/x/web-interface/view":
                self.view(int(q["aid"]))
            elif url.path == "/x/player/playurl":
                self.playurl(int(q["avid"]), int(q["cid"]))
            elif url.path == "/x/v1/dm/list.so":
                self.danmaku(int(q["oid"]))
            elif url.path == "/stat.html":
                self.send_body(200, b"<html><body></body></html>", "text/html")
            elif re.match(r"^/(media|backup)/\d+/\d+/[^/]+$", url.path):
                self.media(os.path.join(ROOT, *unquote(url.path).split("/")[2:]))
            else:
                self.send_body(404, b"not found", "text/plain")
        except (KeyError, ValueError):
            self.send_body(400, b"bad request", "text/plain")

    def view(self, aid):
        pages = pages_of(aid)
        if not pages:
            return self.send_json({"code": -404, "message": "video not found"})
        data = {"aid": aid, "title": read(os.path.join(ROOT, str(aid), "title.txt"), str(aid)),
                "pages": [{"cid": cid_of(aid, n), "page": n,
                           "part": read(os.path.join(ROOT, str(aid), str(n), "part.txt"), "P%d" % n)} for n in pages]}
        self.send_json({"code": 0, "data": data})

    def playurl(self, aid, cid):
        page = cid - aid * 100
        if page not in pages_of(aid):
            return self.send_json({"code": -404, "message": "video not found"})
        base = "http://%s:%d" % self.server.server_address[:2]
        link = lambda kind, name: "%s/%s/%d/%d/%s" % (base, kind, aid, page, quote(name))
        folder = os.path.join(ROOT, str(aid), str(page))
        streams = files_of(aid, page, (".flv", ".mp4"))
        audio = files_of(aid, page, (".m4a", ".mp3"))
        durl = [{"order": i + 1, "size": os.path.getsize(os.path.join(folder, f)),
                 "url": link("media", f), "backup_url": [link("backup", f)]} for i, f in enumerate(streams)]
        fmt = "mp4" if streams and streams[0].lower().endswith(".mp4") else "flv"
        self.send_json({"code": 0, "data": {"format": fmt, "durl": durl,
                                            "audio": link("media", audio[0]) if audio else None}})

    def danmaku(self, cid):
        aid, page = divmod(cid, 100)
        body = read(os.path.join(ROOT, str(aid), str(page), "danmaku.xml"), "<i></i>")
        self.send_body(200, body.encode("utf-8"), "text/xml; charset=utf-8")

    def media(self, path):
        if not os.path.isfile(path):
            return self.send_body(404, b"not found", "text/plain")
        size = os.path.getsize(path)
        start, end = 0, size - 1
        m = re.match(r"bytes=(\d*)-(\d*)", self.headers.get("Range", ""))
        if m:
            if m.group(1):
                start = int(m.group(1))
                end = min(int(m.group(2)), size - 1) if m.group(2) else size - 1
            else:
                start = max(size - int(m.group(2)), 0)
            self.send_response(206)
            self.send_header("Content-Range", "bytes %d-%d/%d" % (start, end, size))
        else:
            self.send_response(200)
        self.send_header("Accept-Ranges", "bytes")
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(end - start + 1))
        self.end_headers()
        with open(path, "rb") as f:
            f.seek(start)
            left = end - start + 1
            while left > 0:
                chunk = f.read(min(65536, left))
                if not chunk:
                    break
                self.wfile.write(chunk)
                left -= len(chunk)


def main():
    global ROOT
    ap = argparse.ArgumentParser(description=__doc__)
    ap.add_argument("--port", type=int, default=8400)
    ap.add_argument("--root", default=".")
    args = ap.parse_args()
    ROOT = args.root
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
