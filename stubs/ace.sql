-- The ACE database tables that the stand-ins read (PostgreSQL). Run once on an empty database;
-- running it again changes nothing.
CREATE TABLE IF NOT EXISTS persons (
    persid text PRIMARY KEY,
    lastname text,
    firstname text
);

CREATE TABLE IF NOT EXISTS devices (
    id text PRIMARY KEY,
    displaytext text,
    description text
);

-- The access-event log: read one entry at a time by the event-log stand-in (as JSON of logno,
-- sender, creationtime, items and optionalitems) and queried by the Dialog Manager server.
CREATE TABLE IF NOT EXISTS accessevents (
    logno bigint PRIMARY KEY,
    eventtype text,
    sender text,
    clientid text,
    application text,
    message text,
    creationtime timestamptz NOT NULL,
    logtime timestamptz NOT NULL,
    firstname text,
    lastname text,
    persno text,
    cardno text,
    username text,
    device text,
    entrance text,
    area text,
    division text,
    items jsonb NOT NULL DEFAULT '{}',
    optionalitems jsonb NOT NULL DEFAULT '[]'
);

CREATE TABLE IF NOT EXISTS eventcategories (
    id text PRIMARY KEY,
    name text NOT NULL
);

CREATE TABLE IF NOT EXISTS eventtypes (
    id text PRIMARY KEY,
    name text NOT NULL,
    categories text[] NOT NULL DEFAULT '{}'
);

-- The intrusion API endpoint: one row, kept by the Dialog Manager server.
CREATE TABLE IF NOT EXISTS rpsapiendpoint (
    id int PRIMARY KEY DEFAULT 1 CHECK (id = 1),
    address text NOT NULL,
    username text NOT NULL,
    password text NOT NULL
);
