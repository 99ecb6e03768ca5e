"""Stand-in for the Melsavan DCR portal (dcr-portal.example), the distributor stock portal.

tally/imei/listPg: the received-stock (GRN) lines of a distributor, one per handset (imei1 and
imei2) of the billing documents seeded in stubs/data/melsavan.json, filtered by brand and billing
dates and paged by pageNo (from 1) and pageSize. A document's handsets come from a compact rule:
`units` handsets whose IMEIs are the type code `tac`, a six-digit serial counting up from
`firstSerial` (two serials a handset) and the Luhn check digit.
tally/save: the distributor's sales lines ({"data": [...]}); every line must name a known
distributor with its Tally serial number and a handset of its stock not sold before, else nothing
is saved and the message names the first bad line.
"""
from standins.common import load, reply

SEED = load('melsavan')
DISTRIBUTORS = {d['code']: d for d in SEED['distributors']}
DOCUMENTS = sorted(SEED['documents'], key=lambda d: (d['billingDate'], d['billingDocument']))
SOLD = {}  # imei1 -> the sales line that took it


def luhn(digits):
    total = 0
    for i, c in enumerate(reversed(digits)):
        n = int(c) * (2 if i % 2 == 0 else 1)
        total += n - 9 if n > 9 else n
    return str((10 - total % 10) % 10)


def imei(tac, serial):
    body = '%s%06d' % (tac, serial)
    return body + luhn(body)


def units(doc):
    """(line, imei1, imei2) for every handset of a billing document."""
    for line in doc['lines']:
        for i in range(line['units']):
            serial = line['firstSerial'] + 2 * i
            yield line, imei(line['tac'], serial), imei(line['tac'], serial + 1)


def find_unit(code):
    """The (document, line, imei1) of a handset by either of its IMEIs, or None."""
    if len(code) != 15 or not code.isdigit() or luhn(code[:14]) != code[14]:
        return None
    for doc in DOCUMENTS:
        for line in doc['lines']:
            offset = int(code[8:14]) - line['firstSerial']
            if code[:8] == line['tac'] and 0 <= offset < 2 * line['units']:
                return doc, line, imei(line['tac'], line['firstSerial'] + offset - offset % 2)
    return None


def grn(request):
    body = request.json() or {}
    params = body.get('params') or {}
    dist = DISTRIBUTORS.get(params.get('distributorCode'))
    if dist is None or dist['tallySerialNo'] != params.get('tallySerialNo'):
        return reply(200, {'code': 401, 'message': 'Unknown distributor or Tally serial number'})
    start, end = params.get('billingStartDate') or '', params.get('billingEndDate') or '9999'
    docs = [d for d in DOCUMENTS if d['distributorCode'] == dist['code']
            and d['brand'].lower() == str(params.get('brand', '')).lower() and start <= d['billingDate'] <= end]
    total = sum(line['units'] for d in docs for line in d['lines'])
    page_no, size = int(body.get('pageNo') or 1), int(body.get('pageSize') or 10)
    if not body.get('paginationFlag', True):
        page_no, size = 1, max(total, 1)
    first, last = (page_no - 1) * size, page_no * size
    rows, n = [], 0
    for doc in docs:
        for line in doc['lines']:
            if n + line['units'] <= first or n >= last:
                n += line['units']
                continue
            for i in range(max(first - n, 0), min(last - n, line['units'])):
                serial = line['firstSerial'] + 2 * i
                rows.append({'billingDocument': doc['billingDocument'], 'billingDate': doc['billingDate'],
                             'brand': doc['brand'], 'materialNumber': line['materialNumber'],
                             'materialDescription': line['description'], 'imei1': imei(line['tac'], serial),
                             'imei2': imei(line['tac'], serial + 1), 'price': line['price'], 'quantity': 1,
                             'customerId': dist['code'], 'customerName': dist['name']})
            n += line['units']
    return reply(200, {'code': 200, 'message': 'success', 'pageNo': page_no, 'pageSize': size,
                       'totalCount': total, 'totalPage': -(-total // size), 'resultList': rows})


def check_line(index, line, taken):
    where = 'Line %d' % (index + 1)
    dist = DISTRIBUTORS.get(line.get('distributorId'))
    if dist is None or dist['tallySerialNo'] != line.get('tallySerialNo'):
        return '%s: unknown distributor %s or Tally serial number' % (where, line.get('distributorId'))
    if not line.get('deliveryOrderId') or not line.get('deliveryDate'):
        return '%s: deliveryOrderId and deliveryDate are required' % where
    code = str(line.get('imei') or '')
    unit = find_unit(code)
    if unit is None or unit[0]['distributorCode'] != dist['code']:
        return '%s: IMEI %s is not in the stock of distributor %s' % (where, code, dist['code'])
    if str(line.get('brand', '')).lower() != unit[0]['brand'].lower():
        return '%s: IMEI %s is not of brand %s' % (where, code, line.get('brand'))
    if unit[2] in SOLD or unit[2] in taken:
        return '%s: IMEI %s is already sold' % (where, code)
    taken[unit[2]] = line
    return None


def save(request):
    body = request.json()
    lines = body.get('data') if isinstance(body, dict) else None
    if not lines:
        return reply(200, {'code': 400, 'message': 'No data'})
    taken = {}
    for index, line in enumerate(lines):
        error = check_line(index, line or {}, taken)
        if error:
            return reply(200, {'code': 400, 'message': error})
    SOLD.update(taken)
    return reply(200, {'code': 200, 'message': 'success', 'data': len(taken)})


def handle(request):
    if request.method == 'POST' and request.path == '/dcr-web/api/rest/v1/tally/imei/listPg':
        return grn(request)
    if request.method == 'POST' and request.path == '/dcr-web/api/rest/v1/tally/save':
        return save(request)
    return reply(404, {'code': 404, 'message': 'Not found'})


HOSTS = ('dcr-portal.example',)
