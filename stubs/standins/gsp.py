"""Stand-in for the GST Suvidha Provider's e-way bill and e-invoice API (einvapi.charteredinfo.com,
gstapi.charteredinfo.com), for the calls GSPIntegrationService.TaxPro makes.

E-way bill: auth (ACCESSTOKEN), ewayapi GENEWAYBILL, GetEwayBill and CANEWB, and printewb (a small
PDF naming the bill). E-invoice: auth and Invoice/irnbydocdetails for the invoices registered in
stubs/data/gsp.json. Every request must carry the ASP id and password; tokens are bound to the GSTIN
and user they were given to. State (tokens, bills) is kept in memory.
"""
import base64
import datetime
import hashlib
import hmac
import json
import math
import re
import secrets
import threading

from standins.common import load, reply

HOSTS = ('einvapi.charteredinfo.com', 'gstapi.charteredinfo.com')

DATA = load('gsp')
KEY = DATA['signing_key'].encode()
LOCK = threading.Lock()
EWB_TOKENS = {}    # token -> (gstin, username)
EINV_TOKENS = {}   # token -> (gstin, user_name)
BILLS = {}         # e-way bill number -> stored bill
NEXT_NO = [DATA['first_ewb_no']]

DATE = '%d/%m/%Y'
STAMP = '%d/%m/%Y %H:%M:%S'
GSTIN = re.compile(r'^[0-9]{2}[0-9A-Z]{13}$')


def ewb_error(message):
    return reply(200, {'status': 0, 'error': {'message': message}})


def einv_error(code, message):
    return reply(200, {'Status': 0, 'ErrorDetails': [{'ErrorCode': code, 'ErrorMessage': message}], 'Data': None})


def asp_ok(q):
    return q.get('aspid') == DATA['asp']['aspid'] and q.get('password') == DATA['asp']['password']


def handle(request):
    q = request.query
    if not asp_ok(q):
        return reply(401, {'status': 0, 'error': {'message': 'Invalid ASP id or password'}})
    path = request.path.lower()
    if path == '/v1.03/dec/auth':
        return ewb_auth(q)
    if path == '/v1.03/dec/ewayapi':
        token = EWB_TOKENS.get(q.get('authtoken'))
        if token is None or token != (q.get('gstin', '').upper(), q.get('username')):
            return ewb_error('Invalid auth token for this GSTIN and user')
        action = q.get('action', '')
        if action == 'GENEWAYBILL' and request.method == 'POST':
            return generate(q['gstin'].upper(), request.json())
        if action == 'GetEwayBill':
            bill = BILLS.get(q.get('ewbNo', ''))
            if bill is None or bill['userGstin'] != q['gstin'].upper():
                return ewb_error('No e-way bill ' + q.get('ewbNo', '') + ' for this GSTIN')
            return reply(200, bill)
        if action == 'CANEWB' and request.method == 'POST':
            return cancel(q['gstin'].upper(), request.json())
        return ewb_error('Unknown action ' + action)
    if path == '/aspapi/v1.0/printewb':
        return print_bill(q.get('Gstin', '').upper(), request.json())
    if path == '/eivital/dec/v1.04/auth':
        return einv_auth(q)
    if path == '/eicore/dec/v1.03/invoice/irnbydocdetails':
        return irn_by_doc(q)
    return reply(404, {'status': 0, 'error': {'message': 'No such service ' + request.path}})


# ---------------------------------------------------------------- e-way bill
def ewb_auth(q):
    gstin, user = q.get('gstin', '').upper(), q.get('username', '')
    for u in DATA['ewb_users']:
        if u['gstin'] == gstin and u['username'] == user and u['password'] == q.get('ewbpwd'):
            token = secrets.token_hex(12)
            with LOCK:
                EWB_TOKENS[token] = (gstin, user)
            return reply(200, {'status': 1, 'authtoken': token})
    return ewb_error('Invalid GSTIN, user name or password')


def bill_faults(gstin, b):
    """What is wrong with a bill sent for generation, as one text ('' when nothing)."""
    faults = []
    own = b.get('fromGstin') if b.get('supplyType') == 'O' else b.get('toGstin')
    if b.get('supplyType') not in ('O', 'I'):
        faults.append('supplyType must be O or I')
    elif own != gstin or b.get('userGstin') != gstin:
        faults.append('the bill is not of GSTIN ' + gstin)
    for name in ('fromGstin', 'toGstin'):
        if b.get(name) != 'URP' and not GSTIN.match(b.get(name) or ''):
            faults.append('invalid ' + name)
    if not 1 <= (b.get('subSupplyType') or 0) <= 12:
        faults.append('invalid subSupplyType')
    if b.get('docType') not in ('INV', 'BIL', 'BOE', 'CHL', 'OTH'):
        faults.append('invalid docType')
    if not 0 < len(b.get('docNo') or '') <= 16:
        faults.append('docNo must have 1 to 16 characters')
    try:
        if datetime.datetime.strptime(b.get('docDate') or '', DATE).date() > datetime.date.today():
            faults.append('docDate is in the future')
    except ValueError:
        faults.append('docDate must be dd/mm/yyyy')
    for name in ('fromPincode', 'toPincode'):
        if not 100000 <= (b.get(name) or 0) <= 999999:
            faults.append('invalid ' + name)
    for name in ('fromStateCode', 'toStateCode'):
        if not 1 <= (b.get(name) or 0) <= 99:
            faults.append('invalid ' + name)
    if not 1 <= (b.get('transMode') or 0) <= 4:
        faults.append('invalid transMode')
    if not 0 < (b.get('transDistance') or 0) <= 4000:
        faults.append('transDistance must be 1 to 4000 km')
    if b.get('transMode') == 1 and not b.get('vehicleNo'):
        faults.append('vehicleNo is needed for road transport')
    if not (b.get('totInvValue') or 0) > 0:
        faults.append('totInvValue must be above 0')
    items = b.get('itemList') or []
    if not items:
        faults.append('itemList is empty')
    for item in items:
        if not re.match(r'^[0-9]{4,8}$', item.get('hsnCode') or ''):
            faults.append('invalid hsnCode in item %s' % item.get('itemNo'))
    return '; '.join(faults)


def generate(gstin, b):
    if not isinstance(b, dict):
        return ewb_error('The request is not a JSON bill')
    fault = bill_faults(gstin, b)
    if fault:
        return ewb_error(fault)
    with LOCK:
        for other in BILLS.values():
            if (other['userGstin'], other['docType'], other['docNo'].upper()) == (gstin, b['docType'], b['docNo'].upper()):
                return ewb_error('An e-way bill (%s) was already generated for document %s' % (other['ewbNo'], b['docNo']))
        number = str(NEXT_NO[0])
        NEXT_NO[0] += 1
        now = datetime.datetime.now().replace(microsecond=0)
        days = math.ceil(b['transDistance'] / 200)
        valid = datetime.datetime.combine(now.date() + datetime.timedelta(days=days), datetime.time(23, 59, 59))
        bill = dict(b, ewbNo=number, ewayBillDate=now.strftime(STAMP), validUpto=valid.strftime(STAMP), status='ACT', cancelDate=None)
        BILLS[number] = bill
    return reply(200, {'ewayBillNo': number, 'ewayBillDate': bill['ewayBillDate'], 'validUpto': bill['validUpto']})


def cancel(gstin, c):
    if not isinstance(c, dict):
        return ewb_error('The request is not JSON')
    number = str(c.get('ewbNo') or '')
    if c.get('cancelRsnCode') not in (1, 2, 3, 4):
        return ewb_error('cancelRsnCode must be 1 to 4')
    with LOCK:
        bill = BILLS.get(number)
        if bill is None or bill['userGstin'] != gstin:
            return ewb_error('No e-way bill ' + number + ' for this GSTIN')
        if bill['status'] == 'CNL':
            return ewb_error('E-way bill %s was already cancelled on %s' % (number, bill['cancelDate']))
        bill['status'] = 'CNL'
        bill['cancelDate'] = datetime.datetime.now().strftime(STAMP)
        bill['cancelRemark'] = c.get('cancelRmrk')
    return reply(200, {'ewayBillNo': number, 'cancelDate': bill['cancelDate']})


def print_bill(gstin, sent):
    bill = BILLS.get(str(sent.get('ewbNo') or '')) if isinstance(sent, dict) else None
    if bill is None or bill['userGstin'] != gstin:
        return reply(400, {'status': 0, 'error': {'message': 'Send the e-way bill of this GSTIN to print'}})
    lines = ['E-Way Bill', 'E-Way Bill No: ' + bill['ewbNo'], 'Generated: ' + bill['ewayBillDate'],
             'Valid Upto: ' + bill['validUpto'], 'Status: ' + bill['status'],
             'Document: %s %s dated %s' % (bill['docType'], bill['docNo'], bill['docDate']),
             'From: %s (%s)' % (bill.get('fromTrdName') or '', bill['fromGstin']),
             'To: %s (%s)' % (bill.get('toTrdName') or '', bill['toGstin']),
             'Distance: %s km  Vehicle: %s' % (bill['transDistance'], bill.get('vehicleNo') or ''),
             'Invoice value: %.2f' % bill['totInvValue']]
    return reply(200, pdf(lines), 'application/pdf')


def pdf(lines):
    """A one-page PDF (Helvetica, uncompressed) with these lines of text."""
    def esc(s):
        return s.encode('latin-1', 'replace').decode('latin-1').replace('\\', '\\\\').replace('(', '\\(').replace(')', '\\)')
    text = 'BT /F1 11 Tf 50 790 Td 16 TL ' + ' '.join('(%s) Tj T*' % esc(l) for l in lines) + ' ET'
    objects = ['<< /Type /Catalog /Pages 2 0 R >>',
               '<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
               '<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] '
               '/Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>',
               '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>',
               '<< /Length %d >>\nstream\n%s\nendstream' % (len(text.encode('latin-1')), text)]
    out = b'%PDF-1.4\n'
    offsets = []
    for n, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += ('%d 0 obj\n%s\nendobj\n' % (n, body)).encode('latin-1')
    xref = len(out)
    out += ('xref\n0 %d\n0000000000 65535 f \n' % (len(objects) + 1)).encode()
    out += ''.join('%010d 00000 n \n' % o for o in offsets).encode()
    out += ('trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' % (len(objects) + 1, xref)).encode()
    return out


# ---------------------------------------------------------------- e-invoice
def einv_auth(q):
    gstin, user = q.get('Gstin', '').upper(), q.get('user_name', '')
    for u in DATA['einv_users']:
        if u['gstin'] == gstin and u['user_name'] == user and u['password'] == q.get('eInvPwd'):
            token = secrets.token_hex(12)
            expiry = datetime.datetime.now() + datetime.timedelta(hours=6)
            with LOCK:
                EINV_TOKENS[token] = (gstin, user)
            return reply(200, {'Status': 1, 'Data': {'ClientId': DATA['asp']['aspid'], 'UserName': user, 'AuthToken': token,
                                                     'TokenExpiry': expiry.strftime('%Y-%m-%d %H:%M:%S')}})
    return einv_error('1005', 'Invalid Gstin, user name or password')


def jwt(payload):
    """A JSON web token signed with HS256 under the stand-in's own key."""
    def b64(data):
        return base64.urlsafe_b64encode(data).rstrip(b'=').decode()
    head = b64(json.dumps({'alg': 'HS256', 'typ': 'JWT'}).encode()) + '.' + b64(json.dumps(payload).encode())
    return head + '.' + b64(hmac.new(KEY, head.encode(), hashlib.sha256).digest())


def irn_by_doc(q):
    gstin, user = q.get('Gstin', '').upper(), q.get('user_name', '')
    if EINV_TOKENS.get(q.get('AuthToken')) != (gstin, user):
        return einv_error('1005', 'Invalid Token')
    if not any(u['gstin'] == gstin and u['user_name'] == user and u['password'] == q.get('eInvPwd') for u in DATA['einv_users']):
        return einv_error('1005', 'Invalid e-invoice password')
    doctype, docnum, docdate = q.get('doctype', '').upper(), q.get('docnum', ''), q.get('docdate', '')
    try:
        day = datetime.datetime.strptime(docdate, DATE)
    except ValueError:
        return einv_error('2211', 'docdate must be dd/mm/yyyy')
    inv = next((i for i in DATA['invoices'] if (i['gstin'], i['doctype'], i['docnum'].upper(), i['docdate'])
                == (gstin, doctype, docnum.upper(), docdate)), None)
    if inv is None:
        return einv_error('2148', 'No IRN for %s %s dated %s' % (doctype, docnum, docdate))
    start = day.year if day.month >= 4 else day.year - 1
    irn = hashlib.sha256((gstin + '%d-%02d' % (start, (start + 1) % 100) + doctype + inv['docnum']).encode()).hexdigest()
    signed = {'SellerGstin': gstin, 'BuyerGstin': inv['buyer_gstin'], 'DocTyp': doctype, 'DocNo': inv['docnum'],
              'DocDt': docdate, 'TotInvVal': inv['total'], 'ItemCnt': inv['items'], 'MainHsnCode': inv['hsn'],
              'Irn': irn, 'AckNo': inv['ack_no'], 'AckDt': inv['ack_dt']}
    qr = {k: signed[k] for k in ('SellerGstin', 'BuyerGstin', 'DocNo', 'DocTyp', 'DocDt', 'TotInvVal', 'ItemCnt', 'MainHsnCode', 'Irn')}
    qr['IrnDt'] = inv['ack_dt']
    issuer = 'GSP stand-in e-invoice signer'
    data = {'AckNo': inv['ack_no'], 'AckDt': inv['ack_dt'], 'Irn': irn,
            'SignedInvoice': jwt({'iss': issuer, 'data': json.dumps(signed)}),
            'SignedQRCode': jwt({'iss': issuer, 'data': json.dumps(qr)}),
            'Status': 'ACT', 'EwbNo': None, 'JwtIssuer': issuer}
    return reply(200, {'Status': 1, 'Data': json.dumps(data)})
