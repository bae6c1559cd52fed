// Parse backend for the game: parse-server on PostgreSQL, listening on 127.0.0.1 only, then the
// seed rows and class-level permissions that the game's code reads (idempotent). Started by start.sh.
const env = (name, def) => process.env[name] || def;
// parse-server's own log files go beside the database, not in this folder.
process.env.PARSE_SERVER_LOGS_FOLDER = require('path').join(env('PARSE_DATA_DIR', '/tmp/jigsaw-pg'), 'logs');
const { ParseServer } = require('parse-server');
const port = Number(env('PARSE_PORT', '1337'));
const appId = env('PARSE_APP_ID', 'jigsaw');
const masterKey = env('PARSE_MASTER_KEY', 'jigsaw-master');
const serverURL = `http://127.0.0.1:${port}/parse`;
const databaseURI = env('PARSE_DATABASE_URI',
  `postgres://postgres@127.0.0.1:${env('PARSE_PG_PORT', '5432')}/${env('PARSE_DB_NAME', 'jigsaw')}`);

const publicRead = { find: { '*': true }, get: { '*': true }, count: { '*': true },
  create: {}, update: {}, delete: {}, addField: {}, protectedFields: { '*': [] } };
const num = { type: 'Number' }, str = { type: 'String' };

// Rows the game reads. ChipsCosts and CoinsCosts are read by index (store element Index), so they
// are inserted in pack order; `cost` is the chips pack price in coins.
const classes = {
  // UIOnlineWindow reads `value` as a string, adds one and saves it back.
  UserCounter: { fields: { value: str }, clp: { ...publicRead, update: { '*': true } },
    rows: [{ value: '0' }] },
  // BonusesManager: one row per online bonus, price in coins.
  OnlineBonusesCosts: { fields: { Bonus: str, Cost: num }, clp: publicRead,
    rows: [{ Bonus: 'Picture', Cost: 15 }, { Bonus: 'Border', Cost: 25 },
      { Bonus: 'Tile4', Cost: 35 }, { Bonus: 'Tile8', Cost: 45 }] },
  ChipsCosts: { fields: { chipsValue: num, cost: num }, clp: publicRead,
    rows: [{ chipsValue: 1500, cost: 10 }, { chipsValue: 5000, cost: 30 },
      { chipsValue: 12000, cost: 60 }, { chipsValue: 30000, cost: 120 }] },
  CoinsCosts: { fields: { coinsValue: num }, clp: publicRead,
    rows: [{ coinsValue: 100 }, { coinsValue: 300 }, { coinsValue: 800 }, { coinsValue: 2000 }] },
};
// Fields the game writes on its users; the leaderboard lists every user (public find/get).
const userFields = { score: num, nickname: str, googlePlayId: str, lastActivityDate: str,
  experience: num, chips: num, coins: num, gamesCount: num, winsCount: num,
  lastCoinsPurchaseDate: str, lastCoinsPurchaseCount: num,
  lastChipsPurchaseDate: str, lastChipsPurchaseCount: num };
const userClp = { find: { '*': true }, get: { '*': true }, count: { '*': true },
  create: { '*': true }, update: { '*': true }, delete: { '*': true }, addField: { '*': true },
  protectedFields: { '*': ['email'] } };

async function rest(method, path, body) {
  const res = await fetch(serverURL + path, { method,
    headers: { 'X-Parse-Application-Id': appId, 'X-Parse-Master-Key': masterKey,
      'Content-Type': 'application/json' },
    body: body === undefined ? undefined : JSON.stringify(body) });
  const json = await res.json();
  if (!res.ok) throw new Error(`${method} ${path}: ${res.status} ${JSON.stringify(json)}`);
  return json;
}

async function ensureSchema(className, fields, clp) {
  const existing = await rest('GET', '/schemas').then(r => r.results.find(s => s.className === className));
  const missing = {};
  for (const [name, type] of Object.entries(fields))
    if (!existing || !existing.fields[name]) missing[name] = type;
  if (!existing) await rest('POST', `/schemas/${className}`, { className, fields: missing, classLevelPermissions: clp });
  else await rest('PUT', `/schemas/${className}`, { className, fields: missing, classLevelPermissions: clp });
}

async function seed() {
  await ensureSchema('_User', userFields, userClp);
  for (const [className, c] of Object.entries(classes)) {
    await ensureSchema(className, c.fields, c.clp);
    const { results } = await rest('GET', `/classes/${className}?limit=1`);
    if (results.length > 0) continue;
    for (const row of c.rows) await rest('POST', `/classes/${className}`, row);
    console.log(`seeded ${className}: ${c.rows.length} rows`);
  }
}

ParseServer.startApp({
  appId, masterKey, databaseURI, serverURL, port, host: '127.0.0.1', mountPath: '/parse',
  masterKeyIps: ['127.0.0.1', '::1'],
  // Users are created readable by everyone so the leaderboard and the account look-up see them.
  enforcePrivateUsers: false,
  // The leaderboard fetches every user without a limit and ranks them itself (top 250 at most).
  defaultLimit: 1000,
  allowClientClassCreation: false,
  verifyServerUrl: false,
}).then(seed).then(() => console.log(`parse-server ready at ${serverURL}`), e => {
  console.error(e);
  process.exit(1);
});
