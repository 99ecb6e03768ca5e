"""Stand-in for a WooCommerce shop's REST orders endpoint (any shop host, /wp-json/wc/v3/orders).

Shops are seeded by host, each with its consumer key and secret (sent in the query) and orders.
Answers the orders of the requested status created after/before the given times, as a JSON
array; a wrong key or secret gets 401, an unknown shop or route 404, as WordPress answers them.
"""
from standins.common import load, reply

_shops = load('woocommerce')['shops']
PATH = '/wp-json/wc/v3/orders'


def matches(request):
    # A client that joins the shop URL to the path with '//' still reaches the route.
    return ('/' + request.path.lstrip('/')) == PATH


def _error(status, code, message):
    return reply(status, {'code': code, 'message': message, 'data': {'status': status}})


def handle(request):
    shop = _shops.get(request.host)
    if shop is None:
        return _error(404, 'rest_no_route', 'No route was found matching the URL and request method.')
    q = request.query
    if q.get('consumer_key') != shop['consumer_key']:
        return _error(401, 'woocommerce_rest_authentication_error', 'Consumer key is invalid.')
    if q.get('consumer_secret') != shop['consumer_secret']:
        return _error(401, 'woocommerce_rest_authentication_error', 'Consumer secret is invalid.')
    status, after, before = q.get('status', 'any'), q.get('after', ''), q.get('before', '')
    orders = [o for o in shop['orders']
              if status in ('any', o['status'])
              and (not after or o['date_created'] > after)
              and (not before or o['date_created'] < before)]
    return reply(200, sorted(orders, key=lambda o: o['date_created'], reverse=True))
