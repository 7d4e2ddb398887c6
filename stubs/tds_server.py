#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server (what XMLSDb.XMLSMSSql reaches through System.Data.SqlClient).
# A small TDS 7.x server on 127.0.0.1 that runs the SQL it is sent on SQLite (Python's sqlite3).
# It answers PRELOGIN (no encryption), LOGIN7 (any user/password), SQL batches (result sets,
# row counts, errors), transaction manager requests (begin/commit/rollback) and attention.
# T-SQL that SQLite reads differently is rewritten first: select top N, getdate(), isnull, len,
# N'...', @@identity/scope_identity(), int identity(1,1), nvarchar(max).
#
#   python3 tds_server.py [--port 14330] [--db FILE] [--init FILE.sql]
#
# --db: the SQLite file (default: a fresh temporary file, removed on exit).
# --init: a script run once at start (statements separated by lines holding only GO).
import os
import re
import signal
import socketserver
import sqlite3
import struct
import sys
import tempfile

PACKET_SIZE = 4096
COLLATION = b'\x09\x04\xd0\x00\x34'  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CMD_SELECT, CMD_INSERT, CMD_DELETE, CMD_UPDATE = 0xC1, 0xC3, 0xC4, 0xC5
DB_FILE = None


def b_varchar(s):
    data = s.encode('utf-16-le')[:510]
    return bytes([len(data) // 2]) + data


def us_varchar(s):
    data = s.encode('utf-16-le')[:8000]
    return struct.pack('<H', len(data) // 2) + data


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(status, curcmd=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, curcmd, count)


def error_token(message, number=50000, cls=16):
    body = struct.pack('<iBB', number, 1, cls) + us_varchar(message) + \
        b_varchar('XMLSTDS') + b_varchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


# ---- T-SQL -> SQLite -------------------------------------------------------------------------

def split_code(sql):
    """Splits sql into (is_code, text) parts: string literals and quoted names are not code."""
    parts, i, start, n = [], 0, 0, len(sql)
    while i < n:
        c = sql[i]
        if c in "'\"[":
            close = ']' if c == '[' else c
            if i > start:
                parts.append((True, sql[start:i]))
            j = i + 1
            while j < n:
                if sql[j] == close:
                    if close != ']' and j + 1 < n and sql[j + 1] == close:
                        j += 2
                        continue
                    break
                j += 1
            parts.append((False, sql[i:j + 1]))
            i = start = j + 1
        else:
            i += 1
    if start < n:
        parts.append((True, sql[start:]))
    return parts


def split_statements(sql):
    stmts, cur = [], ''
    for is_code, text in split_code(sql):
        if not is_code:
            cur += text
            continue
        pieces = text.split(';')
        cur += pieces[0]
        for p in pieces[1:]:
            stmts.append(cur)
            cur = p
    stmts.append(cur)
    return [s.strip() for s in stmts if s.strip()]


REPLACES = [
    (re.compile(r'\bgetdate\s*\(\s*\)', re.I), "datetime('now','localtime')"),
    (re.compile(r'\bisnull\s*\(', re.I), 'ifnull('),
    (re.compile(r'\blen\s*\(', re.I), 'length('),
    (re.compile(r'@@identity|\bscope_identity\s*\(\s*\)', re.I), 'last_insert_rowid()'),
    (re.compile(r'\b(?:big|small|tiny)?int\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+not\s+null)?'
                r'(?:\s+primary\s+key)?', re.I), 'integer primary key autoincrement'),
    (re.compile(r'\(\s*max\s*\)', re.I), ''),
]
TOP = re.compile(r'\bselect\s+(distinct\s+)?top\s*(\(\s*\d+\s*\)|\d+)\s', re.I)


def rewrite_top(sql):
    """select top N ... -> select ... limit N, at the end of that select's own level."""
    while True:
        m = TOP.search(sql)
        if not m:
            return sql
        n = m.group(2).strip('() \t')
        depth, end, pos = 0, len(sql), m.end()
        for is_code, text in split_code(sql[pos:]):
            if is_code:
                for k, c in enumerate(text):
                    if c == '(':
                        depth += 1
                    elif c == ')':
                        depth -= 1
                    if depth < 0:
                        end = pos + k
                        break
            if end != len(sql):
                break
            pos += len(text)
        head = sql[:m.start()] + 'select ' + (m.group(1) or '')
        sql = head + sql[m.end():end].rstrip() + ' limit ' + n + sql[end:]


def translate(sql):
    out, parts = [], split_code(sql)
    for i, (is_code, text) in enumerate(parts):
        if is_code:
            for rx, rep in REPLACES:
                text = rx.sub(rep, text)
            if i + 1 < len(parts) and parts[i + 1][1][0] == "'" and re.search(r'(^|\W)[nN]$', text):
                text = text[:-1]  # N'...' literal
        out.append(text)
    return rewrite_top(''.join(out))


def command_kind(stmt):
    word = stmt.split(None, 1)[0].lower() if stmt.split() else ''
    return {'insert': CMD_INSERT, 'update': CMD_UPDATE, 'delete': CMD_DELETE}.get(word, 0)


# ---- result sets -----------------------------------------------------------------------------

def column_kind(values):
    kind = None
    for v in values:
        if v is None:
            continue
        if isinstance(v, bool) or isinstance(v, int):
            k = 'int'
        elif isinstance(v, float):
            k = 'float'
        elif isinstance(v, bytes):
            k = 'bytes'
        else:
            k = 'text'
        if kind is None or kind == k:
            kind = k
        elif {kind, k} == {'int', 'float'}:
            kind = 'float'
        else:
            kind = 'text'
    return kind or 'text'


def plp(data):
    if data is None:
        return b'\xff' * 8
    out = struct.pack('<Q', len(data))
    for i in range(0, len(data), 8000):
        chunk = data[i:i + 8000]
        out += struct.pack('<I', len(chunk)) + chunk
    return out + b'\x00\x00\x00\x00'


def result_set(names, rows):
    kinds = [column_kind([r[i] for r in rows]) for i in range(len(names))]
    meta = b'\x81' + struct.pack('<H', len(names))
    for name, kind in zip(names, kinds):
        meta += struct.pack('<IH', 0, 0x0001)  # user type, flags: nullable
        if kind == 'int':
            meta += b'\x26\x08'
        elif kind == 'float':
            meta += b'\x6d\x08'
        elif kind == 'bytes':
            meta += b'\xa5\xff\xff'
        else:
            meta += b'\xe7\xff\xff' + COLLATION
        meta += b_varchar((name or '')[:128])
    out = [meta]
    for r in rows:
        row = b'\xd1'
        for v, kind in zip(r, kinds):
            if kind == 'int':
                row += b'\x00' if v is None else b'\x08' + struct.pack('<q', v)
            elif kind == 'float':
                row += b'\x00' if v is None else b'\x08' + struct.pack('<d', float(v))
            elif kind == 'bytes':
                row += plp(v)
            else:
                row += plp(None if v is None else str(v).encode('utf-16-le'))
        out.append(row)
    return b''.join(out)


# ---- connection ------------------------------------------------------------------------------

class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.db = sqlite3.connect(DB_FILE, timeout=10, isolation_level=None, check_same_thread=False)
        self.tran = 0

    def finish(self):
        self.db.close()

    def read_message(self):
        data, kind, status = b'', None, 0
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None
            kind, status, length = head[0], head[1], struct.unpack('>H', head[2:4])[0]
            body = self.recv_exact(length - 8)
            if body is None:
                return None
            data += body
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, payload, kind=0x04):
        step, pid = PACKET_SIZE - 8, 1
        chunks = [payload[i:i + step] for i in range(0, len(payload), step)] or [b'']
        for i, chunk in enumerate(chunks):
            status = 0x01 if i == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack('>BBHHBB', kind, status, len(chunk) + 8, 0x33, pid & 0xFF, 0) + chunk)
            pid += 1

    def handle(self):
        while True:
            msg = self.read_message()
            if msg is None:
                return
            kind, data = msg
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                self.send(self.login(data))
            elif kind == 0x01:
                self.send(self.batch(data))
            elif kind == 0x0E:
                self.send(self.transaction(data))
            elif kind == 0x06:
                self.send(done(DONE_ATTN))
            else:
                self.send(error_token('request type %d is not supported' % kind) + done(DONE_ERROR))

    def prelogin(self):
        options = [(0x00, bytes([11, 0, 0x0C, 0x38, 0, 0])), (0x01, b'\x02'), (0x02, b'\x00'), (0x04, b'\x00')]
        offset, head, body = 5 * len(options) + 1, b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, data):
        version = struct.unpack('<I', data[4:8])[0]
        off, count = struct.unpack('<HH', data[68:72])
        database = data[off:off + 2 * count].decode('utf-16-le') or 'master'
        ack = b'\x01' + struct.pack('>I', version) + b_varchar('Microsoft SQL Server') + bytes([11, 0, 0x0C, 0x38])
        return (envchange(1, b_varchar(database), b_varchar('master')) +
                envchange(7, bytes([len(COLLATION)]) + COLLATION, b'\x00') +
                envchange(4, b_varchar(str(PACKET_SIZE)), b_varchar(str(PACKET_SIZE))) +
                b'\xad' + struct.pack('<H', len(ack)) + ack + done(0))

    @staticmethod
    def skip_headers(data):
        if len(data) >= 4:
            total = struct.unpack('<I', data[:4])[0]
            if 4 <= total <= len(data):
                return data[total:]
        return data

    def batch(self, data):
        text = self.skip_headers(data).decode('utf-16-le', 'replace')
        tokens = []
        for stmt in split_statements(text):
            try:
                cur = self.db.execute(translate(stmt))
                if cur.description is not None:
                    rows = cur.fetchall()
                    tokens.append(result_set([d[0] for d in cur.description], rows))
                    tokens.append([DONE_COUNT, CMD_SELECT, len(rows)])
                elif command_kind(stmt):
                    tokens.append([DONE_COUNT, command_kind(stmt), max(cur.rowcount, 0)])
                else:
                    tokens.append([0, 0, 0])
            except Exception as e:
                tokens.append(error_token(str(e)))
                tokens.append([DONE_ERROR, 0, 0])
                break
        if not any(isinstance(t, list) for t in tokens):
            tokens.append([0, 0, 0])
        last = max(i for i, t in enumerate(tokens) if isinstance(t, list))
        out = b''
        for i, t in enumerate(tokens):
            if isinstance(t, list):
                out += done(t[0] | (DONE_MORE if i != last else 0), t[1], t[2])
            else:
                out += t
        return out

    def transaction(self, data):
        body = self.skip_headers(data)
        request = struct.unpack('<H', body[:2])[0]
        try:
            if request == 5:
                self.db.execute('begin')
                self.tran += 1
                return envchange(8, b'\x08' + struct.pack('<Q', self.tran), b'\x00') + done(0)
            if request in (7, 8):
                if self.db.in_transaction:
                    self.db.execute('commit' if request == 7 else 'rollback')
                return envchange(9 if request == 7 else 10, b'\x00', b'\x08' + struct.pack('<Q', self.tran)) + done(0)
            return done(0)
        except Exception as e:
            return error_token(str(e)) + done(DONE_ERROR)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def run_script(path):
    db = sqlite3.connect(DB_FILE, isolation_level=None)
    with open(path, encoding='utf-8-sig') as f:
        for part in re.split(r'(?im)^\s*go\s*$', f.read()):
            for stmt in split_statements(part):
                db.execute(translate(stmt))
    db.close()


def main(argv):
    global DB_FILE
    args = dict(zip(argv[0::2], argv[1::2]))
    port = int(args.get('--port', 14330))
    temp = None
    DB_FILE = args.get('--db')
    if not DB_FILE:
        fd, temp = tempfile.mkstemp(suffix='.sqlite', prefix='tds_')
        os.close(fd)
        DB_FILE = temp
    if '--init' in args:
        run_script(args['--init'])
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    server = Server(('127.0.0.1', port), Handler)
    print('tds_server listening on 127.0.0.1:%d (%s)' % (port, DB_FILE), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()
        if temp:
            os.remove(temp)


if __name__ == '__main__':
    main(sys.argv[1:])
