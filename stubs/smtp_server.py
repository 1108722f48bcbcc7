#!/usr/bin/python3
"""Stand-in for the SMTP server (localhost:25) that BulkMailingSystem sends through, for runs and tests on this machine.
Hands on to Debian's python3-aiosmtpd: STARTTLS with a self-signed localhost certificate that it makes once, keeps
in ~/.cache/smtp-stub and adds to Mono's store (cert-sync --user; a new certificate at each start would replace the
last one there and leave that store empty every other time), AUTH that accepts only the given login and password, and each received
message stored in the given Maildir folder.
Usage (as root, for port 25): /usr/bin/python3 stubs/smtp_server.py LOGIN PASSWORD MAILDIR"""
import os, ssl, subprocess, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

login, password, maildir = sys.argv[1].encode(), sys.argv[2].encode(), sys.argv[3]
for sub in ("tmp", "new", "cur"):  # Maildir makes these only when the folder itself is new
    os.makedirs(os.path.join(maildir, sub), exist_ok=True)
folder = os.path.expanduser("~/.cache/smtp-stub")
os.makedirs(folder, exist_ok=True)
cert, key = folder + "/cert.pem", folder + "/key.pem"
if not os.path.exists(cert):
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-keyout", key, "-out", cert,
                    "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost"], check=True, capture_output=True)
subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.minimum_version = ssl.TLSVersion.TLSv1  # Mono's SmtpClient negotiates TLS 1.0 only
ctx.set_ciphers("DEFAULT:@SECLEVEL=0")
ctx.load_cert_chain(cert, key)


def authenticate(server, session, envelope, mechanism, auth_data):
    # handled=False: aiosmtpd then answers a refused login with 535 itself (with its default, True, it answers nothing)
    return AuthResult(success=(auth_data.login, auth_data.password) == (login, password), handled=False)


controller = Controller(Mailbox(maildir), hostname="localhost", port=25, tls_context=ctx, authenticator=authenticate)
controller.start()
print("listening on localhost:25, storing in", maildir, flush=True)
try:
    while True:
        time.sleep(3600)
except KeyboardInterrupt:
    controller.stop()
