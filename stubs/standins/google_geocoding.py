"""Stand-in for the Google Maps geocoding API (maps.googleapis.com and maps.google.com,
/maps/api/geocode/json).

address=PIN gives the place of that postal code from the small gazetteer of
stubs/data/google_geocoding.json; latlng=LAT,LNG gives the gazetteer place nearest to the point
(within max_km). As the service does, the answer is HTTP 200 with a status: OK, ZERO_RESULTS,
INVALID_REQUEST, or REQUEST_DENIED with an error_message when the key is missing or not one of the
seeded keys.
"""
import math

from standins.common import load, reply

SEED = load('google_geocoding')


def result(place, with_route):
    comps = [('postal_code', place['pin']), ('locality', place['locality']),
             ('administrative_area_level_2', place['district']),
             ('administrative_area_level_1', place['state']), ('country', place['country'])]
    if with_route:
        comps.insert(0, ('route', place['route']))
    address = '%s, %s %s, %s' % (place['locality'], place['state'], place['pin'], place['country'])
    return {'address_components': [{'long_name': v, 'short_name': v, 'types': [t] if t in ('route', 'postal_code') else [t, 'political']}
                                   for t, v in comps],
            'formatted_address': (place['route'] + ', ' if with_route else '') + address,
            'geometry': {'location': {'lat': place['lat'], 'lng': place['lng']}, 'location_type': 'APPROXIMATE'},
            'place_id': 'stand-in-' + place['pin'],
            'types': ['route'] if with_route else ['postal_code']}


def km(lat1, lng1, lat2, lng2):
    p1, p2, dp, dl = map(math.radians, (lat1, lat2, lat2 - lat1, lng2 - lng1))
    a = math.sin(dp / 2) ** 2 + math.cos(p1) * math.cos(p2) * math.sin(dl / 2) ** 2
    return 6371 * 2 * math.asin(math.sqrt(a))


def answer(status, results=(), message=None):
    body = {'results': list(results), 'status': status}
    if message:
        body['error_message'] = message
    return reply(200, body)


def handle(request):
    if request.path != '/maps/api/geocode/json':
        return reply(404, 'Not Found', 'text/html')
    key = request.query.get('key', '')
    if not key:
        return answer('REQUEST_DENIED', message='You must use an API key to authenticate each request.')
    if key not in SEED['keys']:
        return answer('REQUEST_DENIED', message='The provided API key is invalid.')
    if 'address' in request.query:
        pin = request.query['address'].strip()
        if not pin:
            return answer('INVALID_REQUEST')
        found = [result(p, False) for p in SEED['places'] if p['pin'] == pin]
        return answer('OK', found) if found else answer('ZERO_RESULTS')
    try:
        lat, lng = (float(v) for v in request.query.get('latlng', '').split(','))
    except ValueError:
        return answer('INVALID_REQUEST', message='Invalid request. Invalid \'latlng\' parameter.')
    if not (-90 <= lat <= 90 and -180 <= lng <= 180):
        return answer('INVALID_REQUEST', message='Invalid request. Invalid \'latlng\' parameter.')
    near = min(SEED['places'], key=lambda p: km(lat, lng, p['lat'], p['lng']))
    if km(lat, lng, near['lat'], near['lng']) > SEED['max_km']:
        return answer('ZERO_RESULTS')
    return answer('OK', [result(near, True)])


HOSTS = ('maps.googleapis.com', 'maps.google.com')
