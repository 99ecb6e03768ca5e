"""Stand-in for TradeIndia's buyer-inquiry feed (www.tradeindia.com/utils/my_inquiry.html).

Members are seeded with their user id, profile id, key and inquiries. Answers the member's
inquiries generated between from_date and to_date (yyyy-MM-dd, whole days) as a JSON array,
[] when there are none, and an Error_Message object for an unknown user, profile or key.
"""
import datetime

from standins.common import load, reply

HOSTS = ('www.tradeindia.com',)

_members = load('tradeindia')['members']
MONTHS = ('January', 'February', 'March', 'April', 'May', 'June', 'July', 'August', 'September',
          'October', 'November', 'December')


def _day(text):
    try:
        return datetime.datetime.strptime(text, '%Y-%m-%d').date()
    except (TypeError, ValueError):
        return None


def handle(request):
    if request.path != '/utils/my_inquiry.html':
        return reply(404, '<html><body>Page not found</body></html>', 'text/html')
    q = request.query
    member = next((m for m in _members if (m['userid'], m['profile_id'], m['key']) ==
                   (q.get('userid'), q.get('profile_id'), q.get('key'))), None)
    if member is None:
        return reply(200, {'Error_Message': 'Invalid userid, profile_id or key'})
    start, end = _day(q.get('from_date')), _day(q.get('to_date'))
    if start is None or end is None:
        return reply(200, {'Error_Message': 'from_date and to_date must be yyyy-mm-dd'})
    found = []
    for inquiry in member['inquiries']:
        when = datetime.datetime.strptime(inquiry['generated'], '%Y-%m-%d %H:%M:%S')
        if start <= when.date() <= end:
            row = {k: v for k, v in inquiry.items() if k != 'generated'}
            row['generated_date'] = '%d %s %d' % (when.day, MONTHS[when.month - 1], when.year)
            row['generated_time'] = when.strftime('%H:%M:%S')
            found.append(row)
    return reply(200, found)
