"""Stand-in for the EasyEcom order management API (api.easyecom.io).

Signs in by email, password and location key and hands out a token; answers orders (order-date
or invoice-date range, status and marketplace filters) and returns (credit-note date range) in
small pages linked by data.nextUrl; the product master with each SKU's stock; and the bulk
inventory update, which refuses more than 500 SKUs or an unknown SKU and otherwise sets the stock.
The SKUs are made from the seed's prefix and count. Each bulk request's size is appended to
$STUBS_DIR/easyecom-bulk-sizes.txt.
"""
import json
import os
import secrets
import threading
import urllib.parse

from standins.common import load, reply, STUBS_DIR

HOSTS = ('api.easyecom.io',)

_seed = load('easyecom')
_lock = threading.Lock()
_tokens = {}  # token -> account
_p = _seed['products']
_stock = {'%s%0*d' % (_p['sku_prefix'], _p['digits'], n): float(_p['stock']) for n in range(1, _p['count'] + 1)}
MAX_BULK = 500


def _json(status, value):
    # Compact, as the service writes it (the library looks for "data":[] in the text).
    return reply(status, json.dumps(value, separators=(',', ':')))


def _account(request):
    """The signed-in account of the request's bearer token and API key, or None."""
    auth = request.headers.get('Authorization', '')
    account = _tokens.get(auth[7:]) if auth.startswith('Bearer ') else None
    if account is None or request.headers.get('x-api-key') != account['api_key']:
        return None
    return account


def _token(request):
    body = request.json() or {}
    for account in _seed['accounts']:
        if all(body.get(k) == account[k] for k in ('email', 'password', 'location_key')):
            token = secrets.token_hex(16)
            _tokens[token] = account
            return _json(200, {'code': 200, 'message': 'Successful', 'data': {'token': {'jwt_token': token}}})
    return _json(401, {'code': 401, 'message': 'Invalid email, password or location key', 'data': None})


def _page(request, rows, key):
    """One page of rows from the offset in the query, with a nextUrl that repeats the query."""
    if not rows:
        return _json(200, {'code': 400, 'message': 'No Data Found', 'data': []})
    offset = int(request.query.get('offset', '0'))
    size = _seed['page_size']
    data = {key: rows[offset:offset + size], 'nextUrl': None}
    if offset + size < len(rows):
        query = dict(request.query, offset=str(offset + size))
        data['nextUrl'] = request.path.lstrip('/') + '?' + urllib.parse.urlencode(query)
    return _json(200, {'code': 200, 'message': 'Successful', 'data': data})


def _orders(request):
    q = request.query
    on_invoice = 'invoice_start_date' in q
    field, start, end = (('invoice_date', q.get('invoice_start_date'), q.get('invoice_end_date')) if on_invoice
                         else ('order_date', q.get('start_date'), q.get('end_date')))
    if not start or not end:
        return _json(400, {'code': 400, 'message': 'A start and end date are required', 'data': None})
    statuses = {int(s) for s in q.get('status_id', '').split(',') if s.strip()}
    markets = {int(m) for m in q.get('marketplaceId', '').split(',') if m.strip()}
    rows = sorted((o for o in _seed['orders']
                   if o[field] and start <= o[field] <= end
                   and (not statuses or o['order_status_id'] in statuses)
                   and (not markets or o['marketplace_id'] in markets)), key=lambda o: o[field])
    return _page(request, rows, 'orders')


def _returns(request):
    start, end = request.query.get('credit_note_start_date'), request.query.get('credit_note_end_date')
    if not start or not end:
        return _json(400, {'code': 400, 'message': 'A start and end date are required', 'data': None})
    rows = sorted((r for r in _seed['returns'] if start <= r['credit_note_date'] <= end),
                  key=lambda r: r['credit_note_date'])
    return _page(request, rows, 'credit_notes')


def _products():
    with _lock:
        data = [{'sku': sku, 'product_name': 'Item ' + sku[len(_p['sku_prefix']):], 'mrp': _p['mrp'],
                 'inventory': qty} for sku, qty in _stock.items()]
    return _json(200, {'code': 200, 'message': 'Successful', 'data': data})


def _bulk_update(request, account):
    if request.query.get('xapikey') != account['api_key']:
        return _json(401, {'code': 401, 'message': 'Invalid API key'})
    skus = (request.json() or {}).get('skus')
    if not isinstance(skus, list) or not skus:
        return _json(400, {'code': 400, 'message': 'skus is required'})
    with open(os.path.join(STUBS_DIR, 'easyecom-bulk-sizes.txt'), 'a') as f:
        f.write('%d\n' % len(skus))
    if len(skus) > MAX_BULK:
        return _json(400, {'code': 400, 'message': 'At most %d SKUs per request, got %d' % (MAX_BULK, len(skus))})
    with _lock:
        unknown = [s.get('sku') for s in skus if s.get('sku') not in _stock]
        if unknown:
            return _json(400, {'code': 400, 'message': 'Unknown SKU: ' + ', '.join(map(str, unknown))})
        for s in skus:
            _stock[s['sku']] = float(s.get('quantity', 0))
    return _json(200, {'code': 200, 'message': 'Inventory updated', 'data': {'updated': len(skus)}})


def handle(request):
    if request.method == 'POST' and request.path == '/access/token':
        return _token(request)
    account = _account(request)
    if account is None:
        return _json(401, {'code': 401, 'message': 'Invalid or expired token', 'data': None})
    if request.method == 'GET' and request.path == '/orders/V2/getAllOrders':
        return _orders(request)
    if request.method == 'GET' and request.path == '/orders/getAllReturns':
        return _returns(request)
    if request.method == 'GET' and request.path == '/Products/GetProductMaster':
        return _products()
    if request.method == 'POST' and request.path == '/inventory/bulkInventoryUpdate':
        return _bulk_update(request, account)
    return _json(404, {'code': 404, 'message': 'No route ' + request.path})
