#!/usr/bin/env python3
"""Stand-in web services for the library's tests and example (run through stubs/run).

An HTTP proxy on 127.0.0.1: it answers plain proxy requests and CONNECT. For CONNECT it makes a
certificate for the asked host, signed by the throw-away CA in $STUBS_DIR, and reads the requests
inside TLS. Each request goes to the stand-in module of stubs/standins/ whose HOSTS holds its host
(or whose matches(request) says yes). Nothing is forwarded anywhere else.
"""
import http.server
import importlib
import os
import pkgutil
import socketserver
import ssl
import subprocess
import sys
import tempfile
import threading
import traceback
import urllib.parse

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import standins  # noqa: E402
from standins.common import Request, reply  # noqa: E402

STUBS_DIR = os.environ['STUBS_DIR']
MODULES = [importlib.import_module('standins.' + m.name)
           for m in pkgutil.iter_modules(standins.__path__) if m.name != 'common']

_contexts = {}
_lock = threading.Lock()


def tls_context(host):
    """A server context with a certificate for host, signed by the CA."""
    with _lock:
        if host in _contexts:
            return _contexts[host]
        key = os.path.join(STUBS_DIR, 'leaf.key')
        if not os.path.exists(key):
            subprocess.run(['openssl', 'genrsa', '-out', key, '2048'], check=True, capture_output=True)
        cert = os.path.join(STUBS_DIR, 'cert-%s.pem' % host)
        with tempfile.NamedTemporaryFile('w', suffix='.ext', delete=False) as ext:
            ext.write('subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n'
                      'basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\n' % host)
        csr = subprocess.run(['openssl', 'req', '-new', '-key', key, '-subj', '/CN=' + host],
                             check=True, capture_output=True).stdout
        subprocess.run(['openssl', 'x509', '-req', '-CA', os.path.join(STUBS_DIR, 'ca.pem'),
                        '-CAkey', os.path.join(STUBS_DIR, 'ca.key'), '-set_serial', str(len(_contexts) + 2),
                        '-days', '2', '-sha256', '-extfile', ext.name, '-out', cert],
                       input=csr, check=True, capture_output=True)
        os.unlink(ext.name)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        _contexts[host] = context
        return context


def standin_for(request):
    for module in MODULES:
        if request.host in getattr(module, 'HOSTS', ()):
            return module
    for module in MODULES:
        if hasattr(module, 'matches') and module.matches(request):
            return module
    return None


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    tunnel_host = None

    def log_message(self, format, *args):
        if os.environ.get('STUBS_VERBOSE'):
            sys.stderr.write('stubs: %s %s\n' % (self.tunnel_host or '', format % args))

    def do_CONNECT(self):
        host = self.path.rsplit(':', 1)[0]
        self.send_response(200, 'Connection Established')
        self.end_headers()
        self.wfile.flush()
        try:
            tls = tls_context(host).wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError):
            self.close_connection = True
            return
        type('Tunnel', (Handler,), {'tunnel_host': host})(tls, self.client_address, self.server)
        self.close_connection = True

    def _body(self):
        if self.headers.get('Transfer-Encoding', '').lower() == 'chunked':
            data = b''
            while True:
                size = int(self.rfile.readline().split(b';')[0].strip() or b'0', 16)
                if size == 0:
                    while self.rfile.readline() not in (b'\r\n', b'\n', b''):
                        pass
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def _serve(self):
        target = urllib.parse.urlsplit(self.path)
        if self.tunnel_host:
            scheme, host = 'https', self.tunnel_host
        else:
            scheme, host = target.scheme or 'http', (target.hostname or self.headers.get('Host', '').split(':')[0])
        request = Request(self.command, scheme, host.lower(), target.path or '/', target.query,
                          self.headers, self._body())
        module = standin_for(request)
        try:
            if module is None:
                answer = reply(502, 'No stand-in for host ' + request.host, 'text/plain')
            else:
                answer = module.handle(request)
        except Exception:
            traceback.print_exc()
            answer = reply(500, traceback.format_exc(), 'text/plain')
        status, body, headers = answer
        self.send_response(status)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        if self.command != 'HEAD':
            self.wfile.write(body)

    do_GET = do_POST = do_PUT = do_DELETE = do_PATCH = do_HEAD = _serve


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    server = Server(('127.0.0.1', 0), Handler)
    with open(os.path.join(STUBS_DIR, 'port.tmp'), 'w') as f:
        f.write(str(server.server_address[1]))
    os.rename(os.path.join(STUBS_DIR, 'port.tmp'), os.path.join(STUBS_DIR, 'port'))
    server.serve_forever()


if __name__ == '__main__':
    main()
