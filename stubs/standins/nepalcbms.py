"""Stand-in for Nepal's central billing monitoring system (CBMS) of the Inland Revenue Department
(cbapi.ird.gov.np).

api/bill and api/billreturn take a bill or a credit note as JSON and answer with a bare code:
100 the username, password and seller PAN do not match an API user of stubs/data/nepalcbms.json;
101 the seller already posted that invoice (or credit note) number in that fiscal year;
102 a credit note whose ref_invoice_number is not a bill the seller posted;
103 a body that is not a JSON object; 104 a required field missing or malformed; 200 stored.
The body is read as UTF-8; each stored bill is written to $STUBS_DIR/cbms_bills.json.
"""
import json
import re

from standins.common import artefact, load, reply

SEED = load('nepalcbms')
USERS = {u['username']: u for u in SEED['users']}
BILLS = {(b['seller_pan'], b['fiscal_year'], b['invoice_number']): b for b in SEED['bills']}
RETURNS = {}

AMOUNTS = ('total_sales', 'taxable_sales_vat', 'vat', 'excisable_amount', 'excise', 'taxable_sales_hst',
           'hst', 'amount_for_esf', 'esf', 'export_sales', 'tax_exempted_sales')


def invalid(doc, texts):
    """True when a required text is blank, the fiscal year or PAN is malformed, or an amount is not a
    number of at least 0."""
    if any(not str(doc.get(k) or '').strip() for k in texts):
        return True
    if not re.fullmatch(r'\d{4}\.\d{3}', str(doc.get('fiscal_year'))) or not re.fullmatch(r'\d{9}', str(doc.get('seller_pan'))):
        return True
    return any(not isinstance(doc.get(k, 0), (int, float)) or doc.get(k, 0) < 0 for k in AMOUNTS)


def handle(request):
    if request.method != 'POST' or request.path not in ('/api/bill', '/api/billreturn'):
        return reply(404, 'Not found', 'text/plain')
    doc = request.json()
    if not isinstance(doc, dict):
        return reply(200, '103')
    user = USERS.get(doc.get('username'))
    if user is None or user['password'] != doc.get('password') or user['seller_pan'] != str(doc.get('seller_pan')):
        return reply(200, '100')
    if request.path == '/api/bill':
        if invalid(doc, ('buyer_name', 'invoice_number', 'invoice_date', 'datetimeClient')):
            return reply(200, '104')
        key = (doc['seller_pan'], doc['fiscal_year'], doc['invoice_number'])
        if key in BILLS:
            return reply(200, '101')
        BILLS[key] = doc
        artefact('cbms_bills.json', json.dumps(list(BILLS.values()), indent=1))
        return reply(200, '200')
    if invalid(doc, ('buyer_name', 'ref_invoice_number', 'credit_note_number', 'credit_note_date',
                     'reason_for_return', 'datetimeClient')):
        return reply(200, '104')
    if not any(k[0] == doc['seller_pan'] and k[2] == doc['ref_invoice_number'] for k in BILLS):
        return reply(200, '102')
    key = (doc['seller_pan'], doc['fiscal_year'], doc['credit_note_number'])
    if key in RETURNS:
        return reply(200, '101')
    RETURNS[key] = doc
    return reply(200, '200')


HOSTS = ('cbapi.ird.gov.np',)
