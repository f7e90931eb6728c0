/*
 * Stand-in for the ToolCloud relay server and its token endpoint, as the ERP's RelayDispatcher and
 * RelayConfigurationService (004) use them, on this machine. Socket.IO 2.x (Engine.IO v3), the
 * protocol SocketIoClientDotNet 1.0.5 speaks.
 * - POST /token: Basic credentials of the Windows client and grant_type=refresh_token with a
 *   refresh token it issued or was given at its start give a new access and refresh token; the
 *   old refresh token is void. Anything else is refused.
 * - Socket.IO: the handshake query must carry one of its access tokens under AUTH_PARAMETER
 *   (else ForceDisconnect_Unauthorized) and a Version not below MIN_VERSION (else
 *   ForceDisconnect_VersionMismatch); the socket then serves the query's CompanyId. It sends
 *   CheckingSocketConnection every CHECK_INTERVAL ms and drops a socket that did not answer the
 *   last one with SocketConnectionPersists.
 * - Front for a mobile client: METHOD /companies/<CompanyId>/<endpoint> with Authorization,
 *   Content-Type, Accept and x-databaseid goes out as an ApiRequest to that company's socket;
 *   the caller gets the status (x-statuscode) and the unzipped body that the ERP posts to
 *   /response with the matching x-requestId (504 when none comes within RESPONSE_TIMEOUT ms).
 * - POST /admin/<CompanyId>/<Reason>: emits ForceDisconnect_<Reason> to that company's socket
 *   and disconnects it (for tests).
 * Settings from the environment: RELAY_HOST (127.0.0.1), RELAY_PORT (9100), RELAY_CLIENT_ID,
 * RELAY_CLIENT_SECRET, RELAY_REFRESH_TOKEN, RELAY_AUTH_PARAMETER, RELAY_MIN_VERSION (0),
 * RELAY_CHECK_INTERVAL (10000), RELAY_RESPONSE_TIMEOUT (30000).
 */
'use strict';
const http = require('http');
const crypto = require('crypto');
const zlib = require('zlib');
const querystring = require('querystring');

const env = process.env;
const HOST = env.RELAY_HOST || '127.0.0.1';
const PORT = parseInt(env.RELAY_PORT || '9100', 10);
const CLIENT_ID = env.RELAY_CLIENT_ID || '';
const CLIENT_SECRET = env.RELAY_CLIENT_SECRET || '';
const AUTH_PARAMETER = env.RELAY_AUTH_PARAMETER || '';
const MIN_VERSION = env.RELAY_MIN_VERSION || '0';
const CHECK_INTERVAL = parseInt(env.RELAY_CHECK_INTERVAL || '10000', 10);
const RESPONSE_TIMEOUT = parseInt(env.RELAY_RESPONSE_TIMEOUT || '30000', 10);

const refreshTokens = new Set(env.RELAY_REFRESH_TOKEN ? [env.RELAY_REFRESH_TOKEN] : []);
const accessTokens = new Set();
const companies = new Map();   // CompanyId -> socket
const pending = new Map();     // request id -> waiting front response

function newToken() {
    return crypto.randomBytes(24).toString('hex');
}

// "1.2.3.4" against "1.2": numeric, part by part; missing parts count as 0.
function versionBelow(version, minimum) {
    const a = String(version || '0').split('.').map(Number);
    const b = String(minimum).split('.').map(Number);
    for (let i = 0; i < Math.max(a.length, b.length); i++) {
        const x = a[i] || 0, y = b[i] || 0;
        if (x !== y)
            return x < y;
    }
    return false;
}

function readBody(req, callback) {
    const chunks = [];
    req.on('data', c => chunks.push(c));
    req.on('end', () => callback(Buffer.concat(chunks)));
}

function send(res, status, body, contentType) {
    res.writeHead(status, { 'Content-Type': contentType || 'application/json' });
    res.end(body);
}

function token(req, res, body) {
    const expected = 'Basic ' + Buffer.from(CLIENT_ID + ':' + CLIENT_SECRET).toString('base64');
    if (!CLIENT_ID || req.headers.authorization !== expected)
        return send(res, 401, JSON.stringify({ error: 'invalid_client' }));
    const form = querystring.parse(body.toString());
    if (form.grant_type !== 'refresh_token' || !refreshTokens.delete(form.refresh_token))
        return send(res, 400, JSON.stringify({ error: 'invalid_grant' }));
    const access = newToken(), refresh = newToken();
    accessTokens.add(access);
    refreshTokens.add(refresh);
    send(res, 200, JSON.stringify({ access_token: access, token_type: 'bearer', expires_in: 3600, refresh_token: refresh }));
}

function forceDisconnect(socket, reason) {
    socket.emit('ForceDisconnect_' + reason);
    socket.disconnect(true);
}

function front(req, res, companyId, endpoint, body) {
    const socket = companies.get(companyId);
    if (!socket)
        return send(res, 503, 'company not connected', 'text/plain');
    const id = crypto.randomUUID();
    const timer = setTimeout(() => {
        pending.delete(id);
        send(res, 504, 'no answer', 'text/plain');
    }, RESPONSE_TIMEOUT);
    pending.set(id, { res, timer });
    socket.emit('ApiRequest', JSON.stringify({
        Id: id,
        Endpoint: endpoint,
        HttpMethod: req.method,
        Authorization: req.headers.authorization || '',
        Content: encodeURIComponent(body.toString()),
        ContentType: req.headers['content-type'],
        AcceptedType: req.headers.accept || '',
        DatabaseId: req.headers['x-databaseid'] || ''
    }));
}

function response(req, res, body) {
    const waiting = pending.get(req.headers['x-requestid']);
    send(res, waiting ? 200 : 404, '', 'text/plain');
    if (!waiting)
        return;
    pending.delete(req.headers['x-requestid']);
    clearTimeout(waiting.timer);
    const gzipped = /gzip/.test(req.headers['content-encoding'] || '');
    const content = gzipped ? zlib.gunzipSync(body) : body;
    send(waiting.res, parseInt(req.headers['x-statuscode'], 10) || 502, content, req.headers['content-type'] || 'text/plain');
}

const server = http.createServer((req, res) => {
    readBody(req, body => {
        const path = req.url.split('?')[0];
        let m;
        if (req.method === 'POST' && path === '/token')
            return token(req, res, body);
        if (req.method === 'POST' && path === '/response')
            return response(req, res, body);
        if ((m = /^\/companies\/([^/]+)(\/.*)$/.exec(req.url)))
            return front(req, res, decodeURIComponent(m[1]), m[2], body);
        if (req.method === 'POST' && (m = /^\/admin\/([^/]+)\/(\w+)$/.exec(path))) {
            const socket = companies.get(decodeURIComponent(m[1]));
            if (!socket)
                return send(res, 404, '', 'text/plain');
            forceDisconnect(socket, m[2]);
            return send(res, 200, '', 'text/plain');
        }
        send(res, 404, '', 'text/plain');
    });
});

const io = require('socket.io')(server);

io.on('connection', socket => {
    const query = socket.handshake.query;
    if (versionBelow(query.Version, MIN_VERSION))
        return forceDisconnect(socket, 'VersionMismatch');
    if (!AUTH_PARAMETER || !accessTokens.has(query[AUTH_PARAMETER]))
        return forceDisconnect(socket, 'Unauthorized');
    const companyId = query.CompanyId;
    companies.set(companyId, socket);
    socket.answered = true;
    socket.on('SocketConnectionPersists', id => { if (id === companyId) socket.answered = true; });
    socket.on('disconnect', () => { if (companies.get(companyId) === socket) companies.delete(companyId); });
});

setInterval(() => {
    for (const socket of companies.values()) {
        if (!socket.answered) {
            socket.disconnect(true);
            continue;
        }
        socket.answered = false;
        socket.emit('CheckingSocketConnection');
    }
}, CHECK_INTERVAL);

server.listen(PORT, HOST, () => console.log('relay stand-in listening on http://' + HOST + ':' + PORT + '/'));
