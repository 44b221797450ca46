#!/usr/bin/python3
"""Stands in for the CMS's FTP server (cmsftp.example), which can't be had here.

Serves implicit FTPS (TLS from the first byte) on 127.0.0.1:990 with a self-signed certificate
made at start, and the program's staging and production accounts, both with full rights on the
one root folder given on the command line.
Usage: /usr/bin/python3 stubs/cmsftp_server.py <root folder>
"""
import sys
import tempfile

from OpenSSL import crypto
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer


def self_signed_certificate():
    key = crypto.PKey()
    key.generate_key(crypto.TYPE_RSA, 2048)
    cert = crypto.X509()
    cert.get_subject().CN = "cmsftp.example"
    cert.set_serial_number(1)
    cert.gmtime_adj_notBefore(0)
    cert.gmtime_adj_notAfter(365 * 24 * 3600)
    cert.set_issuer(cert.get_subject())
    cert.set_pubkey(key)
    cert.sign(key, "sha256")
    pem = tempfile.NamedTemporaryFile(suffix=".pem", delete=False)
    pem.write(crypto.dump_privatekey(crypto.FILETYPE_PEM, key) + crypto.dump_certificate(crypto.FILETYPE_PEM, cert))
    pem.close()
    return pem.name


class ImplicitTLSHandler(TLS_FTPHandler):
    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        TLS_FTPHandler.handle(self)


def main():
    root = sys.argv[1]
    authorizer = DummyAuthorizer()
    authorizer.add_user("<STAGING_USER>", "<STAGING_PASSWORD>", root, perm="elradfmwMT")
    authorizer.add_user("<PRODUCTION_USER>", "<PRODUCTION_PASSWORD>", root, perm="elradfmwMT")
    ImplicitTLSHandler.authorizer = authorizer
    ImplicitTLSHandler.certfile = self_signed_certificate()
    FTPServer(("127.0.0.1", 990), ImplicitTLSHandler).serve_forever()


if __name__ == "__main__":
    main()
