"""Stand-in for the WhatsApp reseller API (app.messageautosender.com) and MyOperator's WhatsApp
campaign API (backend.api-wa.co).

Reseller calls (JSON, the reseller's username and password in the body), seeded from
stubs/data/whatsapp.json: reseller/customer/create (409 Conflict when the customer exists),
applyPlan (a plan of the seed list, valid from today for its days), channel/status (a QR image as a
PNG data URI, made here from the customer and channel, for a channel not yet linked) and detail.
message/create takes a customer's username and password as form fields (multipart when files come
with it), checks them and the customer's plan, and records what it received in
$STUBS_DIR/whatsapp_messages.json. MyOperator's /campaign/<name>/api[/v2] checks the apiKey, the
campaign and its number of template parameters and the destination, and records the campaign message
in $STUBS_DIR/myoperator_messages.json. Answers are {"status": ..., "result"|"message": ...}; a
refusal also carries that status as the HTTP status.
"""
import base64
import copy
import datetime
import email.parser
import email.policy
import hashlib
import json
import re
import struct
import threading
import uuid
import zlib

from standins.common import artefact, load, reply

HOSTS = ('app.messageautosender.com', 'backend.api-wa.co')

DATA = load('whatsapp')
RESELLERS = {r['username']: r['password'] for r in DATA['resellers']}
CUSTOMERS = {c['customerUsername']: copy.deepcopy(c) for c in DATA['customers']}
MESSAGES = []
CAMPAIGN_MESSAGES = []
LOCK = threading.Lock()
REASONS = {400: 'Bad Request', 401: 'Unauthorized', 403: 'Forbidden', 404: 'Not Found', 409: 'Conflict'}


def refuse(status, message):
    return reply(status, {'status': status, 'error': REASONS[status], 'message': message})


def plan_expiry(customer):
    if not customer['plan']:
        return ''
    start = datetime.date.fromisoformat(customer['planStart'])
    return (start + datetime.timedelta(days=DATA['plans'][customer['plan']])).isoformat()


def details(customer):
    return {'customerUsername': customer['customerUsername'], 'contactNumber': customer['contactNumber'],
            'emailId': customer['emailId'], 'plan': customer['plan'], 'planStart': customer['planStart'],
            'planExpiry': plan_expiry(customer),
            'planActive': plan_expiry(customer) >= datetime.date.today().isoformat(),
            'channels': customer['channels']}


def png(rows, scale=4):
    """A grey-scale PNG of the given rows of 0/1 modules (1 is black), with a quiet zone of 4."""
    size = len(rows) + 8
    lines = []
    for y in range(size * scale):
        r = y // scale - 4
        pixels = bytes(0 if 0 <= r < len(rows) and 0 <= x // scale - 4 < len(rows) and rows[r][x // scale - 4]
                       else 255 for x in range(size * scale))
        lines.append(b'\0' + pixels)

    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', size * scale, size * scale, 8, 0, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(b''.join(lines))) + chunk(b'IEND', b''))


def qr_image(customer, channel):
    """A QR-style pattern (finder squares in three corners, the rest bits of a hash of the
    customer, channel and date): a valid PNG, not a code a phone could read."""
    n = 25
    bits = ''.join(format(b, '08b') for b in hashlib.sha512(
        ('%s|%s|%s' % (customer, channel, datetime.date.today())).encode()).digest() * 2)
    rows = [[int(bits[(y * n + x) % len(bits)]) for x in range(n)] for y in range(n)]
    for oy, ox in ((0, 0), (0, n - 7), (n - 7, 0)):
        for y in range(7):
            for x in range(7):
                rows[oy + y][ox + x] = int(max(abs(y - 3), abs(x - 3)) != 2)
    return 'data:image/png;base64,' + base64.b64encode(png(rows)).decode()


def reseller_call(action, body):
    if RESELLERS.get(body.get('username')) != body.get('password') or not body.get('username'):
        return refuse(401, 'Reseller username or password is wrong.')
    name = body.get('customerUsername') or ''
    customer = CUSTOMERS.get(name)
    if action == 'create':
        if not name or not body.get('customerPassword') or not re.fullmatch(r'\d{10,12}', body.get('contactNumber') or ''):
            return refuse(400, 'customerUsername, customerPassword and a 10 to 12 digit contactNumber are needed.')
        if customer is not None:
            return refuse(409, 'Customer %s already exists.' % name)
        customer = CUSTOMERS[name] = {
            'reseller': body['username'], 'customerUsername': name, 'customerPassword': body['customerPassword'],
            'contactNumber': body['contactNumber'], 'emailId': body.get('emailId') or '', 'plan': '',
            'planStart': '', 'channels': [{'channelId': 'CH-%s' % uuid.uuid4().hex[:6].upper(), 'linked': False}]}
        return reply(200, {'status': 200, 'result': details(customer)})
    if customer is None or customer['reseller'] != body['username']:
        return refuse(404, 'Customer %s does not exist.' % name)
    if action == 'applyPlan':
        if body.get('plan') not in DATA['plans']:
            return refuse(400, 'Plan %s does not exist.' % body.get('plan'))
        customer.update(plan=body['plan'], planStart=datetime.date.today().isoformat(), planNote=body.get('note') or '')
        return reply(200, {'status': 200, 'result': details(customer)})
    if action == 'channel/status':
        channel = next((c for c in customer['channels'] if c['channelId'] == body.get('channelId')), None)
        if channel is None:
            return refuse(404, 'Channel %s is not a channel of %s.' % (body.get('channelId'), name))
        result = {'channelId': channel['channelId'], 'status': 'connected' if channel['linked'] else 'scan_qr',
                  'image': '' if channel['linked'] else qr_image(name, channel['channelId'])}
        return reply(200, {'status': 200, 'result': result})
    return reply(200, {'status': 200, 'result': details(customer)})


def form_fields(request):
    """The form's fields, and its files as (field, file name, bytes)."""
    kind = request.headers.get('Content-Type') or ''
    if 'multipart/' not in kind:
        return request.form(), []
    message = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
        b'Content-Type: ' + kind.encode() + b'\r\n\r\n' + request.body)
    fields, files = {}, []
    for part in message.iter_parts():
        name = part.get_param('name', header='content-disposition')
        if part.get_filename() is not None:
            files.append((name, part.get_filename(), part.get_payload(decode=True)))
        else:
            fields[name] = part.get_payload(decode=True).decode('utf-8')
    return fields, files


def message_create(request):
    fields, files = form_fields(request)
    customer = CUSTOMERS.get(fields.get('username'))
    if customer is None or customer['customerPassword'] != fields.get('password'):
        status, result = 401, 'Username or password is wrong.'
    elif not details(customer)['planActive']:
        status, result = 403, 'The customer has no active plan.'
    else:
        numbers = [n for n in (fields.get('receiverMobileNo') or '').split(',') if n]
        ids = [i for i in (fields.get('recipientIds') or '').split(',') if i]
        if not numbers and not ids or not all(re.fullmatch(r'\d{10,12}', n) for n in numbers):
            status, result = 400, 'receiverMobileNo must be numbers of 10 to 12 digits, or recipientIds given.'
        else:
            status, result = 200, {'messageId': uuid.uuid4().hex, 'recipients': len(numbers) + len(ids)}
    record = dict(fields, files=[{'field': f, 'name': n, 'size': len(d), 'sha256': hashlib.sha256(d).hexdigest()}
                                 for f, n, d in files], status=status)
    record.pop('password', None)
    with LOCK:
        MESSAGES.append(record)
        artefact('whatsapp_messages.json', json.dumps(MESSAGES, indent=1))
    if status != 200:
        return refuse(status, result)
    return reply(200, {'status': 200, 'result': result})


def campaign(request, name):
    body = request.json()
    if not isinstance(body, dict):
        return reply(400, {'success': False, 'message': 'The body must be a JSON object.'})
    if body.get('apiKey') not in DATA['myoperator']['api_keys']:
        return reply(401, {'success': False, 'message': 'Invalid apiKey.'})
    params = DATA['myoperator']['campaigns'].get(body.get('campaignName'))
    if params is None:
        return reply(400, {'success': False, 'message': 'Campaign %s does not exist.' % body.get('campaignName')})
    if len(body.get('templateParams') or []) != params:
        return reply(400, {'success': False, 'message': 'Campaign %s takes %d template parameters.'
                           % (body['campaignName'], params)})
    if not re.fullmatch(r'(\+?91)?\d{10}', body.get('destination') or ''):
        return reply(400, {'success': False, 'message': 'destination must be a 10-digit mobile number.'})
    record = dict(body, path=request.path, submittedMessageId=uuid.uuid4().hex)
    with LOCK:
        CAMPAIGN_MESSAGES.append(record)
        artefact('myoperator_messages.json', json.dumps(CAMPAIGN_MESSAGES, indent=1))
    return reply(200, {'success': True, 'message': 'Campaign %s sent to %s.' % (name, body['destination']),
                       'submitted_message_id': record['submittedMessageId']})


def handle(request):
    if request.method != 'POST':
        return refuse(404, 'No such call.')
    if request.host == 'backend.api-wa.co':
        m = re.fullmatch(r'/campaign/([^/]+)/api(?:/v2)?', request.path)
        return campaign(request, m.group(1)) if m else reply(404, {'success': False, 'message': 'No such call.'})
    if request.path == '/api/v1/message/create':
        return message_create(request)
    m = re.fullmatch(r'/api/v1/reseller/customer/(create|applyPlan|channel/status|detail)', request.path)
    body = request.json()
    if not m or not isinstance(body, dict):
        return refuse(404 if not m else 400, 'No such call, or the body is not JSON.')
    with LOCK:
        return reseller_call(m.group(1), body)
