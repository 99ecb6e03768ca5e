"""Stand-in for the HSBC corporate connect API (corporate-api.hsbc.com and its test cluster
devcluster.api.p2g.netd2.hsbc.com.hk) that HSBC.cs calls.

Every request carries the client headers and {"data": Base64 of an OpenPGP message signed by the
client key and encrypted to the bank key}; gpg decrypts and verifies it. Payments (pain.001) are
checked and stored, then answered ACCP with a pain.002-style report, or RJCT with <AddtlInf> for a
bad beneficiary bank code; status enquiries by reference; statement transactions by account and
date (the seeded ones and the payments made). Every report is signed by the bank key, encrypted to
the client key and sent as Base64.
At start gpg makes both key pairs in a private home under $STUBS_DIR and writes there the client's
private key (Extreme_private_prod.asc), the bank's public key (HSBCPublicKeyPGP.asc) and one
camt.054 credit notification per seeded payment mode (camt054_MODE.txt), encrypted as the bank
sends them.
"""
import base64
import datetime
import itertools
import json
import os
import re
import subprocess
import threading
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

from standins.common import STUBS_DIR, artefact, load, reply

HOSTS = ('devcluster.api.p2g.netd2.hsbc.com.hk', 'corporate-api.hsbc.com')
DATA = load('hsbc')
PASSPHRASE = '<PRIVATE_KEY_PASSPHRASE>'
HOME = os.path.join(STUBS_DIR, 'hsbc-gnupg')
PAIN001 = '{urn:iso:std:iso:20022:tech:xsd:pain.001.001.03}'
IFSC = re.compile(r'^[A-Z]{4}0[A-Z0-9]{6}$')
BIC = re.compile(r'^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$')

payments = {}
numbers = itertools.count(1)
lock = threading.Lock()


def gpg(*args, data=b''):
    return subprocess.run(['gpg', '--homedir', HOME, '--batch', '--yes', '--pinentry-mode', 'loopback',
                           '--trust-model', 'always', *args], input=data, capture_output=True)


def make_keys():
    os.makedirs(HOME, mode=0o700, exist_ok=True)
    spec = ''
    for name, protection in ((DATA['client_name'], 'Passphrase: ' + PASSPHRASE), (DATA['bank_name'], '%no-protection')):
        spec += ('Key-Type: RSA\nKey-Length: 2048\nKey-Usage: sign\nSubkey-Type: RSA\nSubkey-Length: 2048\n'
                 'Subkey-Usage: encrypt\nName-Real: %s\nExpire-Date: 0\n%s\n%%commit\n' % (name, protection))
    gpg('--gen-key', data=spec.encode())
    fingerprints = re.findall(r'^fpr:+([0-9A-F]{40}):', gpg('--list-keys', '--with-colons').stdout.decode(), re.M)
    client, bank = fingerprints[0], fingerprints[2]   # each key pair lists its primary key, then its subkey
    artefact('Extreme_private_prod.asc', gpg('--passphrase', PASSPHRASE, '--armor', '--export-secret-keys', client).stdout)
    artefact('HSBCPublicKeyPGP.asc', gpg('--armor', '--export', bank).stdout)
    gpg('--delete-secret-keys', client)   # the bank holds only the client's public key
    return client, bank


def seal(text):
    """Signed by the bank, encrypted to the client, as Base64 (--rfc4880: no AEAD packets, which the
    library's OpenPGP reader does not take)."""
    out = gpg('--rfc4880', '--sign', '--encrypt', '--local-user', BANK, '--recipient', CLIENT, data=text.encode())
    return base64.b64encode(out.stdout).decode()


def unseal(body):
    """The client's signed payload, or None when it does not decrypt or is not signed by the client."""
    try:
        message = base64.b64decode(json.loads(body)['data'], validate=True)
    except (ValueError, KeyError, TypeError):
        return None
    out = gpg('--status-fd', '2', '--decrypt', data=message)
    signed = re.search(r'^\[GNUPG:\] VALIDSIG .*\b%s$' % CLIENT, out.stderr.decode(), re.M)
    return out.stdout.decode() if out.returncode == 0 and signed else None


def answer(status, code, desc, **fields):
    return reply(status, dict(statusCode=code, statusDesc=desc, **fields))


def status_report(msg_id, pmt_id, txs, group_status):
    lines = ''
    for tx in txs:
        reason = '<StsRsnInf><AddtlInf>%s</AddtlInf></StsRsnInf>' % escape(tx['reason']) if tx.get('reason') else ''
        lines += ('<TxInfAndSts><OrgnlInstrId>%s</OrgnlInstrId><OrgnlEndToEndId>%s</OrgnlEndToEndId><TxSts>%s</TxSts>%s'
                  '</TxInfAndSts>' % (escape(tx['instr']), escape(tx['e2e']), 'RJCT' if tx.get('reason') else group_status, reason))
    return ('<?xml version="1.0" encoding="utf-8"?><Document xmlns="urn:iso:std:iso:20022:tech:xsd:pain.002.001.03">'
            '<CstmrPmtStsRpt><GrpHdr><MsgId>STS%s</MsgId><CreDtTm>%s</CreDtTm></GrpHdr><OrgnlGrpInfAndSts>'
            '<OrgnlMsgId>%s</OrgnlMsgId><OrgnlMsgNmId>pain.001.001.03</OrgnlMsgNmId><GrpSts>%s</GrpSts></OrgnlGrpInfAndSts>'
            '<OrgnlPmtInfAndSts><OrgnlPmtInfId>%s</OrgnlPmtInfId>%s</OrgnlPmtInfAndSts></CstmrPmtStsRpt></Document>'
            % (escape(msg_id), datetime.datetime.now().strftime('%Y-%m-%dT%H:%M:%S'), escape(msg_id), group_status,
               escape(pmt_id), lines))


def pay(profile, payload):
    try:
        doc = ET.fromstring(payload.encode())
    except ET.ParseError:
        return answer(400, 'RJCT', 'Payload is not a pain.001.001.03 document')
    at = lambda el, path: (el.findtext('/'.join(PAIN001 + p for p in path.split('/'))) or '').strip()
    info = doc.find(PAIN001 + 'CstmrCdtTrfInitn/' + PAIN001 + 'PmtInf')
    if info is None:
        return answer(400, 'RJCT', 'Payload is not a pain.001.001.03 document')
    account = at(info, 'DbtrAcct/Id/Othr/Id')
    if account not in profile['accounts']:
        return answer(400, 'RJCT', 'Debtor account %s is not held by profile %s' % (account, profile['profile_id']))
    txs = []
    for el in info.findall(PAIN001 + 'CdtTrfTxInf'):
        amount = el.find(PAIN001 + 'Amt/' + PAIN001 + 'InstdAmt')
        currency = amount.get('Ccy', '') if amount is not None else ''
        code = at(el, 'CdtrAgt/FinInstnId/BIC') or at(el, 'CdtrAgt/FinInstnId/ClrSysMmbId/MmbId')
        kind, pattern = ('IFSC', IFSC) if currency == 'INR' else ('BIC', BIC)
        tx = dict(instr=at(el, 'PmtId/InstrId'), e2e=at(el, 'PmtId/EndToEndId'), currency=currency,
                  amount=float(amount.text) if amount is not None else 0.0, name=at(el, 'Cdtr/Nm'))
        if not pattern.match(code):
            tx['reason'] = 'Beneficiary bank code %s is not a valid %s for %s' % (code or '(none)', kind, tx['e2e'])
        txs.append(tx)
    msg_id, pmt_id = at(doc, 'CstmrCdtTrfInitn/GrpHdr/MsgId'), at(info, 'PmtInfId')
    if not txs or any('reason' in tx for tx in txs):
        return answer(400, 'RJCT', 'Payment rejected', referenceId='',
                      responseBase64=seal(status_report(msg_id, pmt_id, txs, 'RJCT')))
    with lock:
        reference = 'HSBCIN%08d' % next(numbers)
        payments[reference] = dict(profile=profile['profile_id'], account=account, date=at(info, 'ReqdExctnDt'),
                                   msg_id=msg_id, pmt_id=pmt_id, txs=txs)
    return answer(200, 'ACCP', 'Accepted', referenceId=reference,
                  responseBase64=seal(status_report(msg_id, pmt_id, txs, 'ACCP')))


def status(profile, payload):
    try:
        enquiry = ET.fromstring(payload.encode())
    except ET.ParseError:
        return answer(400, 'RJCT', 'Payload is not a status enquiry')
    reference = (enquiry.findtext('Key/ReferenceID') or '').strip()
    payment = payments.get(reference)
    if payment is None or payment['profile'] != profile['profile_id']:
        return answer(404, 'RJCT', 'No payment with reference %s' % reference)
    return answer(200, 'ACCP', 'Accepted', referenceId=reference,
                  responseBase64=seal(status_report(payment['msg_id'], payment['pmt_id'], payment['txs'], 'ACCP')))


def statement(profile, payload):
    try:
        query = json.loads(payload)
        account, day = query['accountNumber'], query['transactionDate'][:10]
    except (ValueError, KeyError, TypeError):
        return answer(400, 'RJCT', 'Payload is not a transactions query')
    if account not in profile['accounts']:
        return answer(400, 'RJCT', 'Account %s is not held by profile %s' % (account, profile['profile_id']))
    rows = [(t['reference'], t['statement'], t['booked'], t['information'], t['amount'], t['currency'])
            for t in DATA['transactions'] if t['account'] == account and t['booked'][:10] == day]
    for reference, p in list(payments.items()):
        if p['account'] == account and p['date'] == day:
            rows += [(tx['instr'] or reference, reference, day + 'T00:00:00', 'PAYMENT TO %s %s' % (tx['name'], tx['e2e']),
                      -tx['amount'], tx['currency']) for tx in p['txs']]
    items = [{'items': {'transactionReference': r[0], 'statementReference': r[1], 'bookingDateTime': r[2],
                        'transactionInformation': r[3], 'transactionAmount': {'amount': r[4], 'currency': r[5]}}}
             for r in rows]
    return answer(200, 'ACCP', 'Accepted', reportBase64=seal(json.dumps({'transactions': {'transaction': items}})))


ROUTES = ((re.compile(r'^/cmb-connect-payments-pa-payment-(cert|prod)-proxy/v1/(bulk-)?payments/instant-receipt$'), pay),
          (re.compile(r'^/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/status$'), status),
          (re.compile(r'^/cmb-connect-payments-pa-account-prod-proxy/v2/transactions$'), statement))


def handle(request):
    route = next((r for p, r in ROUTES if p.match(request.path)), None)
    if request.method != 'POST' or route is None:
        return answer(404, 'RJCT', 'No such operation')
    headers = request.headers
    profile = next((p for p in DATA['profiles'] if p['profile_id'] == headers.get('x-hsbc-profile-id')), None)
    if (profile is None or headers.get('x-hsbc-client-id') != profile['client_id']
            or headers.get('x-hsbc-client-secret') != profile['client_secret']
            or headers.get('x-hsbc-country-code') != 'IN' or not headers.get('x-payload-type')):
        return answer(401, 'RJCT', 'Client authentication failed: unknown profile, client id or secret')
    payload = unseal(request.body)
    if payload is None:
        return answer(400, 'RJCT', 'Payload could not be decrypted or its signature is not the client key')
    return route(profile, payload)


def notification(n):
    return ('<?xml version="1.0" encoding="utf-8"?><Document xmlns="urn:iso:std:iso:20022:tech:xsd:camt.054.001.08">'
            '<BkToCstmrDbtCdtNtfctn><GrpHdr><MsgId>%(id)s</MsgId><CreDtTm>%(booked)sT09:30:00</CreDtTm></GrpHdr>'
            '<Ntfctn><Id>%(id)s</Id><CreDtTm>%(booked)sT09:30:00</CreDtTm><Acct><Id><Othr><Id>%(account)s</Id></Othr></Id>'
            '</Acct><Ntry><Amt Ccy="INR">%(amount).2f</Amt><CdtDbtInd>CRDT</CdtDbtInd><BookgDt><Dt>%(booked)s</Dt></BookgDt>'
            '<NtryDtls><TxDtls><Refs><AcctSvcrRef>%(reference)s</AcctSvcrRef></Refs><AmtDtls><InstdAmt>'
            '<Amt Ccy="INR">%(amount).2f</Amt></InstdAmt></AmtDtls><RltdPties><Dbtr><Pty><Nm>%(debtor)s</Nm></Pty></Dbtr>'
            '<DbtrAcct><Id><Othr><Id>%(debtor_account)s</Id></Othr></Id></DbtrAcct><CdtrAcct><Id><Othr>'
            '<Id>%(creditor_account)s</Id></Othr></Id></CdtrAcct></RltdPties><RltdAgts><DbtrAgt><FinInstnId><ClrSysMmbId>'
            '<MmbId>%(debtor_agent)s</MmbId></ClrSysMmbId></FinInstnId></DbtrAgt></RltdAgts><RmtInf><Ustrd>%(remittance)s'
            '</Ustrd></RmtInf><AddtlNtryInf>%(mode)s</AddtlNtryInf></TxDtls></NtryDtls></Ntry></Ntfctn>'
            '</BkToCstmrDbtCdtNtfctn></Document>'
            % {k: escape(v) if isinstance(v, str) else v for k, v in n.items()})


CLIENT, BANK = make_keys()
for n in DATA['notifications']:
    artefact('camt054_%s.txt' % n['mode'], seal(notification(n)))
