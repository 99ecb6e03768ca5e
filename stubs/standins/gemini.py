"""Stand-in for Google's generative language API (generativelanguage.googleapis.com), generateContent.

No model can be had here, so this answers one kind of prompt plainly: it asks for an API key in the
x-goog-api-key header (one of stubs/data/gemini.json), reads the field names of the "Array of (...)"
the prompt asks for, finds the statement's transaction lines in the prompt's text (a date, the
narration, an optional reference number and value date, the amount and Dr or Cr; the lines of a
PDF's text may run into each other) and answers them as that JSON array in
candidates[0].content.parts[0].text.
"""
import json
import re

from standins.common import load, reply

HOSTS = ('generativelanguage.googleapis.com',)

DATA = load('gemini')
DATE = r'(\d{2})[/-](\d{2})[/-](\d{4})'
LINE = re.compile(DATE + r'\s*(.+?)\s+(?:(\d{4,})\s+)?(?:' + DATE + r'\s+)?([\d,]+\.\d{2})\s*(Dr|Cr|DR|CR)(?![a-z])\.?')
FIELDS = re.compile(r'Array of \(([^)]*)\)')


def error(status, code, message):
    return reply(status, {'error': {'code': status, 'message': message, 'status': code}})


def transactions(text):
    for number, m in enumerate(LINE.finditer(text), 1):
        dd, mm, yyyy, remark, ref, vdd, vmm, vyyyy, amount, dr_cr = m.groups()
        txn_date = '%s-%s-%s 00:00:00' % (yyyy, mm, dd)
        yield {'id': str(number), 'txn_date': txn_date, 'debit_credit': dr_cr.title() + '.',
               'amount': float(amount.replace(',', '')), 'cheque_no': ref or '',
               'value_date': '%s-%s-%s 00:00:00' % (vyyyy, vmm, vdd) if vdd else txn_date,
               'remark': remark.strip(), 'trans_id': ref or '', 'type': re.split(r'[\s/-]', remark.strip())[0]}


def handle(request):
    key = (request.headers.get('x-goog-api-key') or request.query.get('key') or '').strip()
    if not key:
        return error(403, 'PERMISSION_DENIED', 'The request has no API key.')
    if key not in DATA['api_keys']:
        return error(400, 'INVALID_ARGUMENT', 'API key not valid. Please pass a valid API key.')
    m = re.fullmatch(r'/v1(?:beta)?/models/([^/:]+):generateContent', request.path)
    if request.method != 'POST' or not m or m.group(1) not in DATA['models']:
        return error(404, 'NOT_FOUND', 'No model or method at %s %s.' % (request.method, request.path))
    body = request.json() or {}
    prompt = ''.join(p.get('text', '') for c in body.get('contents') or [] for p in c.get('parts') or [])
    fields = FIELDS.search(prompt)
    if not prompt or not fields:
        return error(400, 'INVALID_ARGUMENT', 'The prompt asks for no array of fields.')
    names = [f.split()[-1] for f in fields.group(1).split(',') if f.strip()]
    rows = [{n: t.get(n, '') for n in names} for t in transactions(prompt[fields.end():])]
    return reply(200, {'candidates': [{'content': {'role': 'model', 'parts': [{'text': json.dumps(rows)}]},
                                       'finishReason': 'STOP', 'index': 0}]})
