"""Stand-in for Amazon MWS (mws.amazonservices.in), the Reports section's GetReport call.

A call is a form POST signed with signature version 2 (HmacSHA256 over "POST", host, path and the
sorted, percent-encoded parameters) by a developer's secret key. A valid call for a seller that
authorised that developer (Merchant and MWSAuthToken) gets the body of the seller's report of that
id, built from stubs/data/amazon_mws.json: GST MTR reports as a zip holding one CSV named after the
report type, seller and period; settlement reports as tab-separated text whose first line after
the header carries the settlement id, period, deposit date and the total of all amounts.
Refusals are XML ErrorResponse documents with a <Message>.
"""
import base64
import csv
import datetime
import hashlib
import hmac
import io
import urllib.parse
import zipfile

from standins.common import load, reply

HOSTS = ('mws.amazonservices.in',)

DATA = load('amazon_mws')
SECRETS = {d['access_key']: d['secret_key'] for d in DATA['developers']}
SELLERS = {s['seller_id']: s for s in DATA['sellers']}
REPORTS = {r['report_id']: r for r in DATA['reports']}


def error(status, code, message, kind='Sender'):
    body = ('<?xml version="1.0"?>\n<ErrorResponse xmlns="http://mws.amazonaws.com/doc/2009-01-01/">'
            '<Error><Type>%s</Type><Code>%s</Code><Message>%s</Message></Error><RequestID>%s</RequestID>'
            '</ErrorResponse>' % (kind, code, message.replace('&', '&amp;').replace('<', '&lt;'),
                                  hashlib.md5(message.encode()).hexdigest()))
    return reply(status, body, 'text/xml')


def encode(value):
    return urllib.parse.quote(value, safe='-_.~')


def signature(secret, host, path, params):
    query = '&'.join(encode(k) + '=' + encode(v) for k, v in sorted(params.items()) if k != 'Signature')
    text = '\n'.join(('POST', host.lower(), path or '/', query))
    return base64.b64encode(hmac.new(secret.encode(), text.encode(), hashlib.sha256).digest()).decode()


def gst_mtr_zip(report):
    columns = DATA['gst_mtr_columns'][report['type']]
    text = io.StringIO()
    writer = csv.writer(text, lineterminator='\n')
    writer.writerow(columns)
    for row in report['rows']:
        writer.writerow([row.get(c, '') for c in columns])
    start, end = (datetime.date.fromisoformat(report[k]) for k in ('start_date', 'end_date'))
    name = '%s-%s-%s-%s.csv' % (report['type'][len('GET_'):], report['seller_id'],
                                start.strftime('%Y_%m_%d'), end.strftime('%Y_%m_%d'))
    data = io.BytesIO()
    with zipfile.ZipFile(data, 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr(zipfile.ZipInfo(name, date_time=end.timetuple()[:6]), text.getvalue())
    return data.getvalue()


def settlement_text(report):
    columns = DATA['settlement_columns']
    total = sum(float(r['amount']) for r in report['rows'])
    head = {'settlement-id': report['settlement_id'], 'settlement-start-date': report['start_date'],
            'settlement-end-date': report['end_date'], 'deposit-date': report['deposit_date'],
            'total-amount': '%.2f' % total, 'currency': report['currency']}
    lines = [columns, [head.get(c, '') for c in columns]]
    for row in report['rows']:
        lines.append([report['settlement_id'] if c == 'settlement-id' else row.get(c, '') for c in columns])
    return ''.join('\t'.join(line) + '\n' for line in lines)


def handle(request):
    if request.method != 'POST':
        return error(405, 'InvalidHttpMethod', 'Calls must be POSTed.')
    params = request.form()
    params.update(request.query)
    for name, value in (('SignatureVersion', '2'), ('SignatureMethod', 'HmacSHA256'), ('Version', '2009-01-01')):
        if params.get(name) != value:
            return error(400, 'InvalidParameterValue', '%s must be %s.' % (name, value))
    try:
        stamp = datetime.datetime.strptime(params.get('Timestamp', ''), '%Y-%m-%dT%H:%M:%SZ')
    except ValueError:
        return error(400, 'MissingParameter', 'Timestamp is missing or not in ISO 8601 form.')
    if abs((datetime.datetime.now(datetime.timezone.utc).replace(tzinfo=None) - stamp).total_seconds()) > 900:
        return error(400, 'RequestExpired', 'Timestamp is more than 15 minutes from now.')
    secret = SECRETS.get(params.get('AWSAccessKeyId', ''))
    if secret is None:
        return error(401, 'InvalidAccessKeyId', 'The AWS Access Key Id you provided does not exist.')
    expected = signature(secret, request.host, request.path, params)
    if not hmac.compare_digest(expected, params.get('Signature', '')):
        return error(403, 'SignatureDoesNotMatch', 'The signature of the request does not match the one '
                     'computed with the secret key of this access key.')
    seller = SELLERS.get(params.get('Merchant', ''))
    if seller is None or seller['developer'] != params['AWSAccessKeyId'] \
            or seller['auth_token'] != params.get('MWSAuthToken'):
        return error(401, 'AccessDenied', 'The seller has not authorised this developer with that MWSAuthToken.')
    if params.get('Action') != 'GetReport':
        return error(400, 'InvalidAction', 'Action %s is not served.' % params.get('Action'))
    report = REPORTS.get(params.get('ReportId', ''))
    if report is None or report['seller_id'] != seller['seller_id']:
        return error(400, 'InvalidParameterValue', 'Report %s does not exist for this seller.' % params.get('ReportId'))
    if report['type'].startswith('GET_GST_MTR_'):
        body, kind = gst_mtr_zip(report), 'application/zip'
    else:
        body, kind = settlement_text(report).encode('utf-8'), 'text/plain; charset=utf-8'
    return reply(200, body, kind, {'Content-MD5': base64.b64encode(hashlib.md5(body).digest()).decode()})
