"""What the stand-ins share: the request, answers, seed data and $STUBS_DIR."""
import json
import os
import urllib.parse

STUBS_DIR = os.environ.get('STUBS_DIR', '')
DATA_DIR = os.path.join(os.path.dirname(os.path.dirname(os.path.abspath(__file__))), 'data')


class Request:
    def __init__(self, method, scheme, host, path, query, headers, body):
        self.method = method
        self.scheme = scheme
        self.host = host
        self.path = path
        self.query_string = query
        self.query = {k: v[-1] for k, v in urllib.parse.parse_qs(query, keep_blank_values=True).items()}
        self.headers = headers
        self.body = body

    def text(self):
        return self.body.decode('utf-8', 'replace')

    def json(self):
        """The body as JSON, or None when it is not JSON."""
        try:
            return json.loads(self.text())
        except ValueError:
            return None

    def form(self):
        return {k: v[-1] for k, v in urllib.parse.parse_qs(self.text(), keep_blank_values=True).items()}


def reply(status, body, content_type='application/json', headers=None):
    """An answer: the status, the body (text, bytes, or any other value sent as JSON) and headers."""
    if isinstance(body, str):
        body = body.encode('utf-8')
    elif not isinstance(body, bytes):
        body = json.dumps(body).encode('utf-8')
    all_headers = {'Content-Type': content_type}
    all_headers.update(headers or {})
    return status, body, all_headers


def load(name):
    """The seed data of stubs/data/NAME.json."""
    with open(os.path.join(DATA_DIR, name + '.json'), encoding='utf-8') as f:
        return json.load(f)


def artefact(name, data):
    """Writes something a test reads (keys, a message received) under $STUBS_DIR."""
    path = os.path.join(STUBS_DIR, name)
    with open(path, 'wb' if isinstance(data, bytes) else 'w') as f:
        f.write(data)
    return path
