#!/usr/bin/env python3
# Stand-in for the maker's bug-report web receiver and mail server, which can't be had here: it takes the HTTP POST
# (multipart form with the zipped report) and SMTP mail on 127.0.0.1 and stores what arrived in a folder.
# usage: receiver.py <folder> [http port, default 8025] [smtp port, default 2525]
import email, email.policy, os, socketserver, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FOLDER = sys.argv[1]
HTTP_PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8025
SMTP_PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 2525


def new_folder(kind):
    path = os.path.join(FOLDER, "%s-%s-%d" % (kind, time.strftime("%Y%m%d-%H%M%S"), time.monotonic_ns() % 1000000))
    os.makedirs(path)
    return path


def store(kind, message):
    """Writes the message's plain fields to fields.txt and each attached file under its own name."""
    path = new_folder(kind)
    with open(os.path.join(path, "fields.txt"), "w") as fields:
        for key in ("From", "To", "Subject"):
            if message[key]:
                fields.write("%s: %s\n" % (key, message[key]))
        for part in message.walk():
            if part.is_multipart():
                continue
            filename = part.get_filename()
            if filename:
                with open(os.path.join(path, os.path.basename(filename)), "wb") as attachment:
                    attachment.write(part.get_payload(decode=True))
            else:
                name = part.get_param("name", header="content-disposition") or part.get_content_type()
                fields.write("%s: %s\n" % (name, part.get_payload(decode=True).decode("utf-8", "replace")))
    print("received %s into %s" % (kind, path), flush=True)


class Http(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        head = ("Content-Type: %s\r\n\r\n" % self.headers.get("Content-Type", "text/plain")).encode()
        store("http", email.message_from_bytes(head + body, policy=email.policy.default))
        self.send_response(200)
        self.send_header("Content-Length", "2")
        self.end_headers()
        self.wfile.write(b"OK")


class Smtp(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 localhost bug-report receiver")
        while True:
            line = self.rfile.readline().decode("utf-8", "replace").strip()
            if not line:
                return
            command = line[:4].upper()
            if command in ("HELO", "EHLO"):
                self.reply("250 localhost")
            elif command == "DATA":
                self.reply("354 end with <CRLF>.<CRLF>")
                data = bytearray()
                for raw in iter(self.rfile.readline, b""):
                    if raw in (b".\r\n", b".\n"):
                        break
                    data += raw[1:] if raw.startswith(b"..") else raw
                store("smtp", email.message_from_bytes(bytes(data), policy=email.policy.default))
                self.reply("250 stored")
            elif command == "QUIT":
                self.reply("221 bye")
                return
            else:
                self.reply("250 OK")


os.makedirs(FOLDER, exist_ok=True)
socketserver.ThreadingTCPServer.allow_reuse_address = True
smtp = socketserver.ThreadingTCPServer(("127.0.0.1", SMTP_PORT), Smtp)
threading.Thread(target=smtp.serve_forever, daemon=True).start()
ThreadingHTTPServer(("127.0.0.1", HTTP_PORT), Http).serve_forever()
