-- The MOM message DB (SQLite): sqlite3 MessageDB.db < MessageDB.sql
-- Publish: 0 point-to-point, 1 publish. Flag: how the message was stored (1: a sync message).
-- ErrorMessage, ReturnMessage, CompleteReport and ChannelReport are written by the MOM server.

CREATE TABLE Message (
	MsgID TEXT NOT NULL,
	Publish INTEGER NOT NULL,
	Flag INTEGER NOT NULL,
	SendTime TEXT NOT NULL,
	MsgXml TEXT NOT NULL,
	PRIMARY KEY (MsgID, Publish)
);

-- The error queue: a receiver that a message failed to reach. MsgMode: 0 sync, 1 async, 2 publish.
CREATE TABLE ErrorMessage (
	MsgID TEXT NOT NULL,
	MsgMode INTEGER NOT NULL,
	EntityTag TEXT NOT NULL DEFAULT '',
	AppType TEXT NOT NULL DEFAULT '',
	AppTag TEXT NOT NULL DEFAULT '',
	MsgType TEXT NOT NULL DEFAULT ''
);

-- The return message of a sync message.
CREATE TABLE ReturnMessage (
	MsgID TEXT NOT NULL,
	Flag INTEGER NOT NULL,
	RetMsgXml TEXT NOT NULL
);

-- The complete route report (a report message) of a message.
CREATE TABLE CompleteReport (
	MsgID TEXT NOT NULL,
	Flag INTEGER NOT NULL,
	ReportMsgXml TEXT NOT NULL
);

-- The report (MOMChannelReport XML) of one channel of a message, by its target.
CREATE TABLE ChannelReport (
	MsgID TEXT NOT NULL,
	Publish INTEGER NOT NULL,
	Flag INTEGER NOT NULL,
	ChannelID TEXT NOT NULL,
	IsReceipt INTEGER NOT NULL,
	EntityTag TEXT NOT NULL DEFAULT '',
	AppType TEXT NOT NULL DEFAULT '',
	AppTag TEXT NOT NULL DEFAULT '',
	MsgType TEXT NOT NULL DEFAULT '',
	ReportXml TEXT NOT NULL
);
