// Stand-in for the ElroDex game server, which is not part of this project: the REST API
// (accounts, JalveLin bids under "" and "lt1/", FunRoller bets under "api/ro/") and the
// Socket.IO round loops (event prefixes "", "lt1-", "ro-") that the client scripts call.
// Plain and in memory: seed accounts come from accounts.json beside this file, nothing is
// written back. Node's http + socket.io 4.8. Settings (environment):
//   ELRODEX_PORT (3000; 0 = any free port), ELRODEX_BID_SECONDS (48), ELRODEX_AUTOSUBMIT_SECONDS (2),
//   ELRODEX_CALC_SECONDS (3), ELRODEX_SPIN_SECONDS (5), ELRODEX_RESULT_SECONDS (2).
// Prints "listening on http://127.0.0.1:PORT/" once it listens on 127.0.0.1.

'use strict';

const http = require('http');
const crypto = require('crypto');
const path = require('path');
const fs = require('fs');
const { Server } = require('socket.io');

function setting(name, fallback) {
    const value = Number(process.env[name]);
    return process.env[name] !== undefined && process.env[name] !== '' && Number.isFinite(value) && value >= 0
        ? value : fallback;
}

const PORT = setting('ELRODEX_PORT', 3000);
const TIMES = {
    bidding: setting('ELRODEX_BID_SECONDS', 48),
    autosubmit: setting('ELRODEX_AUTOSUBMIT_SECONDS', 2),
    calculating: setting('ELRODEX_CALC_SECONDS', 3),
    spin: setting('ELRODEX_SPIN_SECONDS', 5),
    result: setting('ELRODEX_RESULT_SECONDS', 2),
};
const NEW_ACCOUNT_COINS = 1000;

// ----- Accounts and sessions -----------------------------------------------------------------

const accounts = JSON.parse(fs.readFileSync(path.join(__dirname, 'accounts.json'), 'utf8')).map(makeAccount);
const sessions = new Map(); // token -> { account, deviceId }

function makeAccount(fields) {
    return Object.assign({}, fields, {
        deleted: false,
        pending: { lt: 0, lt1: 0, ro: 0 },   // winnings not yet claimed, per game
        history: { lt: [], lt1: [], ro: [] } // settled rounds the account bet in: { roundNumber, bets }
    });
}

function userJson(a) {
    return { acnumber: a.acnumber, email: a.email, mobile: a.mobile, coins: a.coins, gameAccess: a.gameAccess };
}

function newSession(account, deviceId) {
    const token = crypto.randomBytes(24).toString('hex');
    sessions.set(token, { account, deviceId: String(deviceId || '') });
    return token;
}

function sessionOf(token) {
    const s = sessions.get(token);
    return s && !s.account.deleted ? s : null;
}

function newAccountNumber() {
    let n;
    do { n = String(crypto.randomInt(1000000000, 10000000000)); } while (accounts.some(a => a.acnumber === n));
    return n;
}

// ----- Games and bets ------------------------------------------------------------------------

// key: per-game account state; events: socket event prefix; roulette: 0/00/1-36 table, else 0-9 wheel.
const GAMES = {
    lt: { key: 'lt', events: '', roulette: false },
    lt1: { key: 'lt1', events: 'lt1-', roulette: false },
    ro: { key: 'ro', events: 'ro-', roulette: true },
};

const RED = [1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36];
const range = (from, to) => Array.from({ length: to - from + 1 }, (_, i) => String(from + i));
const OUTSIDE = {
    DOZEN: { 1: range(1, 12), 2: range(13, 24), 3: range(25, 36) },
    COLUMN: { COL_1: range(1, 36).filter(n => n % 3 === 1), COL_2: range(1, 36).filter(n => n % 3 === 2),
        COL_3: range(1, 36).filter(n => n % 3 === 0) },
    LOW_HIGH: { LOW: range(1, 18), HIGH: range(19, 36) },
    ODD_EVEN: { ODD: range(1, 36).filter(n => n % 2 === 1), EVEN: range(1, 36).filter(n => n % 2 === 0) },
    COLOR: { RED: RED.map(String), BLACK: range(1, 36).filter(n => !RED.includes(Number(n))) },
};
const INSIDE = { NUMBER: 1, SPLIT: 2, STREET: 3, CORNER: 4, FIVE_NUMBER: 5, SIX_LINE: 6 };
const TABLE_NUMBERS = ['0', '00'].concat(range(1, 36));

// The numbers a FunRoller bet covers, or null when the bet is not one of the table's.
function coveredNumbers(betType, betValue) {
    const values = (Array.isArray(betValue) ? betValue : [betValue]).map(v => String(v).trim());
    if (INSIDE[betType]) {
        const ok = values.length === INSIDE[betType] && new Set(values).size === values.length
            && values.every(v => TABLE_NUMBERS.includes(v));
        return ok ? values : null;
    }
    return OUTSIDE[betType] && values.length === 1 ? OUTSIDE[betType][values[0]] || null : null;
}

const isAmount = v => Number.isInteger(v) && v > 0;

// JalveLin: a hit pays 9 times its stake; FunRoller: 36/n times the stake of a bet on n numbers.
function payout(game, bet) {
    return game.roulette ? Math.floor(bet.amount * 36 / bet.numbers.length) : bet.amount * 9;
}

// ----- HTTP ----------------------------------------------------------------------------------

function send(res, status, body) {
    res.writeHead(status, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(body));
}

function readBody(req) {
    return new Promise(resolve => {
        let text = '';
        req.on('data', chunk => { text += chunk; });
        req.on('end', () => {
            if (text.trim() === '') return resolve({});
            try { resolve(JSON.parse(text)); } catch (e) { resolve(null); }
        });
    });
}

function authorised(req) {
    const m = /^Bearer (.+)$/.exec(req.headers.authorization || '');
    return m ? sessionOf(m[1]) : null;
}

const unauthorised = res => send(res, 401, { success: false, statusCode: 401, status: 0, message: 'Unauthorized: invalid or expired token' });
const isText = v => typeof v === 'string' && v.trim() !== '';

function register(body, res) {
    if (!isText(body.mobile) || !isText(body.email) || !isText(body.password)) {
        return send(res, 400, { statusCode: 400, status: 0, message: 'mobile, email and password are required' });
    }
    const email = body.email.trim().toLowerCase();
    if (accounts.some(a => !a.deleted && a.email.toLowerCase() === email)) {
        return send(res, 409, { statusCode: 409, status: 0, message: 'Email already exists' });
    }
    const account = makeAccount({ acnumber: newAccountNumber(), email, mobile: body.mobile.trim(), password: body.password,
        coins: NEW_ACCOUNT_COINS, gameAccess: { lt: true, lt1: true, ro: true } });
    accounts.push(account);
    const accessToken = newSession(account, body.deviceId);
    send(res, 201, { statusCode: 201, status: 1, message: 'Registration successful', data: { accessToken, user: userJson(account) } });
}

function login(body, res) {
    if (!isText(body.acnumber) || !isText(body.password)) {
        return send(res, 400, { statusCode: 400, status: 0, message: 'acnumber and password are required' });
    }
    const account = accounts.find(a => !a.deleted && a.acnumber === body.acnumber.trim());
    if (!account) return send(res, 200, { statusCode: 200, status: 0, message: 'Account not found' });
    if (account.password !== body.password) return send(res, 200, { statusCode: 200, status: 0, message: 'Invalid password' });

    const deviceId = String(body.deviceId || '');
    for (const socket of io.sockets.sockets.values()) {
        const s = socket.data.session;
        if (s.account === account && s.deviceId !== deviceId) {
            socket.emit('device-forceLogout', { forceLogout: true, message: 'Logged in on another device' });
        }
    }
    const accessToken = newSession(account, deviceId);
    send(res, 200, { statusCode: 200, status: 1, message: 'Login successful', data: { accessToken, user: userJson(account) } });
}

// Takes the coins of a bet list and records it in the current round, or answers why not.
function placeBets(game, account, bets, res, message) {
    const round = rounds[game.key];
    if (round.phase !== 'bidding' && round.phase !== 'autosubmit') {
        return send(res, 400, { success: false, message: 'Betting is locked. Please wait for the next round.' });
    }
    const total = bets.reduce((sum, b) => sum + b.amount, 0);
    if (total > account.coins) {
        return send(res, 400, { success: false, message: `Insufficient coins: balance ${account.coins}, bet total ${total}` });
    }
    account.coins -= total;
    if (!round.bets.has(account)) round.bets.set(account, []);
    round.bets.get(account).push(...bets);
    send(res, 200, { success: true, message, data: { roundNumber: round.roundNumber, totalBetAmount: total, coins: account.coins } });
}

function jalveLinBid(game, account, body, res) {
    const bids = body.bids;
    if (!Array.isArray(bids) || bids.length === 0) return send(res, 400, { success: false, message: 'No bids sent' });
    const bad = bids.find(b => !b || !Number.isInteger(b.bidNumber) || b.bidNumber < 0 || b.bidNumber > 9 || !isAmount(b.amount));
    if (bad) return send(res, 400, { success: false, message: 'Invalid bid: ' + JSON.stringify(bad) });
    placeBets(game, account, bids.map(b => ({ betType: 'NUMBER', betValue: String(b.bidNumber), numbers: [String(b.bidNumber)],
        amount: b.amount })), res, 'Bid placed successfully');
}

function funRollerBets(game, account, body, res) {
    const list = body.bets;
    if (!Array.isArray(list) || list.length === 0) return send(res, 400, { success: false, message: 'No bets sent' });
    const bets = [];
    for (const b of list) {
        const numbers = b && typeof b.betType === 'string' ? coveredNumbers(b.betType, b.betValue) : null;
        if (!numbers || !isAmount(b.amount)) return send(res, 400, { success: false, message: 'Invalid bet: ' + JSON.stringify(b) });
        bets.push({ betType: b.betType, betValue: b.betValue, numbers, amount: b.amount });
    }
    placeBets(game, account, bets, res, 'Bets placed successfully');
}

function claim(game, account, res) {
    const amount = account.pending[game.key];
    if (amount <= 0) return send(res, 400, { success: false, message: 'No winnings to claim' });
    account.pending[game.key] = 0;
    account.coins += amount;
    send(res, 200, { success: true, message: `Claimed ${amount} coins`,
        data: { coins: account.coins, pendingWinningCoins: 0, totalBalance: account.coins } });
}

function winningBalance(game, account, res) {
    const pending = account.pending[game.key];
    send(res, 200, { success: true, message: 'Winning balance fetched',
        data: { coins: account.coins, pendingWinningCoins: pending, totalBalance: account.coins + pending } });
}

// "METHOD /path" -> handler(account, body, res); every one but register and login needs a token.
const ROUTES = {
    'GET /api/users/profile': (a, body, res) => send(res, 200, { statusCode: 200, status: 1, message: 'Profile fetched',
        data: { user: userJson(a) } }),
    'DELETE /api/users/me': (a, body, res) => {
        a.deleted = true;
        send(res, 200, { statusCode: 200, status: 1, message: 'Account deleted' });
    },
    'POST /api/bid': (a, body, res) => jalveLinBid(GAMES.lt, a, body, res),
    'POST /lt1/api/bid': (a, body, res) => jalveLinBid(GAMES.lt1, a, body, res),
    'POST /api/ro/bets': (a, body, res) => funRollerBets(GAMES.ro, a, body, res),
    'POST /api/users/claim-winnings': (a, body, res) => claim(GAMES.lt, a, res),
    'POST /lt1/api/users/claim-winnings': (a, body, res) => claim(GAMES.lt1, a, res),
    'POST /api/ro/users/claim-winnings': (a, body, res) => claim(GAMES.ro, a, res),
    'GET /api/users/winning-balance': (a, body, res) => winningBalance(GAMES.lt, a, res),
    'GET /lt1/api/users/winning-balance': (a, body, res) => winningBalance(GAMES.lt1, a, res),
    'GET /api/ro/users/winning-balance': (a, body, res) => winningBalance(GAMES.ro, a, res),
};

const server = http.createServer(async (req, res) => {
    const route = req.method + ' ' + new URL(req.url, 'http://localhost').pathname;
    const body = await readBody(req);
    if (body === null || typeof body !== 'object') return send(res, 400, { success: false, status: 0, message: 'Invalid JSON body' });
    if (route === 'POST /api/users/register') return register(body, res);
    if (route === 'POST /api/users/login') return login(body, res);
    if (!ROUTES[route]) return send(res, 404, { success: false, message: 'Not found: ' + route });
    const session = authorised(req);
    if (!session) return unauthorised(res);
    ROUTES[route](session.account, body, res);
});

// ----- Socket.IO and the round loops ---------------------------------------------------------

const io = new Server(server);

io.use((socket, next) => {
    const session = sessionOf(socket.handshake.auth && socket.handshake.auth.token);
    if (!session) return next(new Error('Unauthorized'));
    socket.data.session = session;
    next();
});

const rounds = {};
for (const key of Object.keys(GAMES)) {
    rounds[key] = { roundNumber: 0, phase: 'bidding', phaseSeconds: 0, roundEnds: 0, isJoker: false,
        winning: null, revealed: false, bets: new Map(), lastTen: [] };
}

const seconds = value => Math.ceil(value);
const timeLeft = round => Math.max(0, Math.ceil((round.roundEnds - Date.now()) / 1000));
const winningText = round => (round.revealed ? String(round.winning) : '');

function socketsOf(account) {
    return Array.from(io.sockets.sockets.values()).filter(s => s.data.session.account === account);
}

function lastTenReply(game) {
    const round = rounds[game.key];
    const now = new Date().toISOString();
    return { success: true, timestamp: now, data: { lastTenWinners: round.lastTen, fetchedAt: now, currentPhase: round.phase,
        count: round.lastTen.length, timeLeft: timeLeft(round), duration: seconds(round.phaseSeconds),
        roundNumber: round.roundNumber, winningNumber: winningText(round) } };
}

// clickCount 1 is the last settled round the account bet in, 2 the one before, and so on.
function lastBidReply(game, account, request) {
    const clickCount = request && Number.isInteger(request.clickCount) && request.clickCount > 0 ? request.clickCount : 1;
    const history = account.history[game.key];
    const entry = history[history.length - clickCount];
    if (!entry) return { success: true, message: 'No previous bet found', bets: [], hasLastBid: false };
    const bets = entry.bets.map(b => {
        const item = { betType: b.betType, betValue: Array.isArray(b.betValue) ? b.betValue.join(',') : String(b.betValue),
            amount: b.amount };
        if (!game.roulette) item.bidNumber = Number(b.betValue);
        return item;
    });
    return { success: true, message: 'Previous bet found', roundNumber: entry.roundNumber, bets,
        hasLastBid: history.length > clickCount };
}

io.on('connection', socket => {
    const account = socket.data.session.account;
    for (const game of Object.values(GAMES)) {
        const round = rounds[game.key];
        socket.emit(game.events + 'welcome', { message: 'Welcome', acnumber: account.acnumber,
            roundNumber: round.roundNumber, phase: round.phase });
        socket.on(game.events + 'lastTenWinners', () => socket.emit(game.events + 'lastTenWinners', lastTenReply(game)));
        socket.on(game.events + 'getUserLastBid', request =>
            socket.emit(game.events + 'userLastBidResponse', lastBidReply(game, account, request)));
    }
});

function setPhase(game, phase, phaseSeconds) {
    const round = rounds[game.key];
    round.phase = phase;
    round.phaseSeconds = phaseSeconds;
    io.emit(game.events + 'phaseChange', { roundNumber: round.roundNumber, phase, duration: seconds(phaseSeconds),
        isJoker: round.isJoker });
}

function startRound(game) {
    const round = rounds[game.key];
    round.roundNumber++;
    round.bets = new Map();
    round.winning = null;
    round.revealed = false;
    round.isJoker = !game.roulette && crypto.randomInt(10) === 0;
    round.roundEnds = Date.now() + 1000 * (TIMES.bidding + TIMES.autosubmit + TIMES.calculating + TIMES.spin + TIMES.result);
    setPhase(game, 'bidding', TIMES.bidding);
    for (const socket of io.sockets.sockets.values()) {
        const history = socket.data.session.account.history[game.key];
        const betLastRound = history.length > 0 && history[history.length - 1].roundNumber === round.roundNumber - 1;
        socket.emit(game.events + 'newRound', { roundNumber: round.roundNumber, phase: 'bidding',
            duration: seconds(TIMES.bidding), lastTenWinners: round.lastTen, isCheckLastBid: betLastRound });
    }
    after(TIMES.bidding, () => {
        setPhase(game, 'autosubmit', TIMES.autosubmit);
        after(TIMES.autosubmit, () => {
            const n = crypto.randomInt(game.roulette ? 38 : 10);
            round.winning = game.roulette ? (n === 37 ? '00' : String(n)) : n;
            setPhase(game, 'calculating', TIMES.calculating);
            after(TIMES.calculating, () => {
                setPhase(game, 'playSpin', TIMES.spin + TIMES.result);
                round.revealed = true;
                io.emit(game.events + 'playSpin', { roundNumber: round.roundNumber, winningNumber: round.winning,
                    phase: 'playSpin', timeLeft: timeLeft(round), duration: seconds(TIMES.spin), timestamp: new Date().toISOString() });
                after(TIMES.spin, () => {
                    settle(game);
                    after(TIMES.result, () => startRound(game));
                });
            });
        });
    });
}

function after(secs, fn) {
    setTimeout(fn, secs * 1000);
}

function winningColor(number) {
    if (number === '0' || number === '00') return 'green';
    return RED.includes(Number(number)) ? 'red' : 'black';
}

// Announces the result, pays each account's hits into its pending winnings and keeps the history.
function settle(game) {
    const round = rounds[game.key];
    const winning = String(round.winning);
    const result = { roundNumber: round.roundNumber, winningNumber: winning };
    if (game.roulette) result.winningColor = winningColor(winning);
    else result.multiplier = 9;
    io.emit(game.events + 'roundResult', result);
    if (game.roulette) io.emit(game.events + 'roundCompleted', result);

    round.lastTen = round.lastTen.concat([round.winning]).slice(-10);
    for (const [account, bets] of round.bets) {
        account.history[game.key].push({ roundNumber: round.roundNumber, bets });
        const hits = bets.filter(b => b.numbers.includes(winning));
        const won = hits.reduce((sum, b) => sum + payout(game, b), 0);
        if (won <= 0) continue;
        account.pending[game.key] += won;
        const pending = account.pending[game.key];
        const update = { success: true, message: `You won ${won} coins`, timestamp: new Date().toISOString(),
            data: { coins: account.coins, pendingWinningCoins: pending, totalBalance: account.coins + pending, rewardAmount: won,
                roundWinningNumber: round.winning, isManualWinner: false, type: 'round_won', winningAmount: won,
                winningEntries: hits.length } };
        for (const socket of socketsOf(account)) socket.emit(game.events + 'balanceUpdate', update);
    }
}

setInterval(() => {
    for (const game of Object.values(GAMES)) {
        const round = rounds[game.key];
        io.emit(game.events + 'timerUpdate', { roundNumber: round.roundNumber, phase: round.phase, timeLeft: timeLeft(round),
            winningNumber: winningText(round) });
    }
}, 1000);

server.listen(PORT, '127.0.0.1', () => {
    console.log(`listening on http://127.0.0.1:${server.address().port}/`);
    for (const game of Object.values(GAMES)) startRound(game);
});
