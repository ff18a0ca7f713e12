-- BelveNex Management Server schema 22.1.0.64 for PostgreSQL (DataStore PostgreSQLORM).
-- Apply to an existing database:  psql --username=USER --dbname=DATABASE --file=postgresql.sql
-- Column names are created double-quoted, with the exact case the server's SQL uses ("InstanceID").
-- Running it again changes nothing that is there.

CREATE TABLE IF NOT EXISTS "bpasystem"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "SchemaVersion" VARCHAR(32) NOT NULL
);

-- Repository objects: the construct serialised by XmlSerializer of its runtime class ("ClassName") in "Data".
CREATE TABLE IF NOT EXISTS "constructs"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "ConstructType" INTEGER NOT NULL DEFAULT 0,
    "ParentID" VARCHAR(64) NOT NULL DEFAULT '',
    "Name" VARCHAR(255) NOT NULL DEFAULT '',
    "ClassName" VARCHAR(255) NOT NULL,
    "ModifiedBy" VARCHAR(64) NOT NULL DEFAULT '',
    "ModifiedOn" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "Data" TEXT NOT NULL
);
CREATE INDEX IF NOT EXISTS "IX_constructs_Type" ON "constructs" ("ConstructType", "ParentID");
CREATE INDEX IF NOT EXISTS "IX_constructs_Class" ON "constructs" ("ClassName");

-- Revisions: earlier versions of workflows, tasks, triggers and processes, kept when one is written again;
-- with RecycleBin, the last version of one that was deleted. Comments: what users noted on a revision.
CREATE TABLE IF NOT EXISTS "snapshots"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "ConstructID" VARCHAR(64) NOT NULL,
    "ConstructType" INTEGER NOT NULL DEFAULT 0,
    "ParentID" VARCHAR(64) NOT NULL DEFAULT '',
    "Name" VARCHAR(255) NOT NULL DEFAULT '',
    "ClassName" VARCHAR(255) NOT NULL,
    "CreatedBy" VARCHAR(64) NOT NULL DEFAULT '',
    "CreatedOn" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "RecycleBin" BOOLEAN NOT NULL DEFAULT FALSE,
    "Data" TEXT NOT NULL
);
CREATE INDEX IF NOT EXISTS "IX_snapshots_Construct" ON "snapshots" ("ConstructID", "CreatedOn");
-- the comments column is added on its own, so that a "snapshots" table laid without it gets it too
ALTER TABLE "snapshots" ADD COLUMN IF NOT EXISTS "Comments" TEXT NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS "executionevents"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "ConstructID" VARCHAR(64) NOT NULL DEFAULT '',
    "Type" INTEGER NOT NULL DEFAULT 0,
    "StartDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "EndDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "ResultCode" INTEGER NOT NULL DEFAULT 0,
    "ResultText" TEXT NOT NULL DEFAULT '',
    "InstanceID" VARCHAR(64) NOT NULL DEFAULT '',
    "AgentID" VARCHAR(64) NOT NULL DEFAULT '',
    "TransactionID" VARCHAR(64) NOT NULL DEFAULT '',
    "WorkflowInstanceID" VARCHAR(64) NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS "IX_executionevents_Instance" ON "executionevents" ("InstanceID");
CREATE INDEX IF NOT EXISTS "IX_executionevents_Start" ON "executionevents" ("StartDateTime");
CREATE INDEX IF NOT EXISTS "IX_executionevents_Transaction" ON "executionevents" ("TransactionID");

-- Audit events.
CREATE TABLE IF NOT EXISTS "generalevents"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "EventDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "EventType" INTEGER NOT NULL DEFAULT 0,
    "StatusType" INTEGER NOT NULL DEFAULT 0,
    "UserID" VARCHAR(64) NOT NULL DEFAULT '',
    "ConstructID" VARCHAR(64) NOT NULL DEFAULT '',
    "ConstructType" INTEGER NOT NULL DEFAULT 0,
    "EventText" TEXT NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS "IX_generalevents_Date" ON "generalevents" ("EventDateTime");

CREATE TABLE IF NOT EXISTS "instances"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "InstanceID" VARCHAR(64) NOT NULL DEFAULT '',
    "ConstructID" VARCHAR(64) NOT NULL DEFAULT '',
    "ConstructType" INTEGER NOT NULL DEFAULT 0,
    "AgentID" VARCHAR(64) NOT NULL DEFAULT '',
    "TransactionID" VARCHAR(64) NOT NULL DEFAULT '',
    "WorkflowInstanceID" VARCHAR(64) NOT NULL DEFAULT '',
    "StartDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "EndDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "Status" INTEGER NOT NULL DEFAULT 0,
    "ResultCode" INTEGER NOT NULL DEFAULT 0,
    "ResultText" TEXT NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS "IX_instances_Start" ON "instances" ("StartDateTime");

CREATE TABLE IF NOT EXISTS "taskstepevents"
(
    "ID" VARCHAR(64) NOT NULL PRIMARY KEY,
    "InstanceID" VARCHAR(64) NOT NULL DEFAULT '',
    "ConstructID" VARCHAR(64) NOT NULL DEFAULT '',
    "StepNumber" INTEGER NOT NULL DEFAULT 0,
    "StartDateTime" TIMESTAMP(3) NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    "ResultCode" INTEGER NOT NULL DEFAULT 0,
    "ResultText" TEXT NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS "IX_taskstepevents_Instance" ON "taskstepevents" ("InstanceID");

-- Built-in rows: the system row, the root folders, the Administrator (password "admin", kept as its SHA-256 hex)
-- with every system permission and full control (item permissions) of the root folders and the server properties,
-- and the server properties. "Data" is what XmlSerializer gives for each class.

INSERT INTO "bpasystem" ("ID", "SchemaVersion") VALUES ('{F910794D-0969-409d-9096-BB9A5BF3D5FE}', '22.1.0.64')
ON CONFLICT ("ID") DO NOTHING;

INSERT INTO "constructs" ("ID", "ConstructType", "ParentID", "Name", "ClassName", "Data") VALUES
('{589D12C2-1282-4466-B7E3-FE547509AF31}', 1, '', 'Workflows', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{589D12C2-1282-4466-B7E3-FE547509AF31}</ID><ParentID /><Name>Workflows</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{E893A7FD-2758-4315-9181-93F8728332E5}', 1, '', 'Tasks', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{E893A7FD-2758-4315-9181-93F8728332E5}</ID><ParentID /><Name>Tasks</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}', 1, '', 'Triggers', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}</ID><ParentID /><Name>Triggers</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}', 1, '', 'Processes', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}</ID><ParentID /><Name>Processes</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}', 1, '', 'Users', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}</ID><ParentID /><Name>Users</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}', 1, '', 'User Groups', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}</ID><ParentID /><Name>User Groups</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}', 1, '', 'Agents', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}</ID><ParentID /><Name>Agents</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{84334DCF-3643-4988-83CA-79019097AA7D}', 1, '', 'Process Agents', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{84334DCF-3643-4988-83CA-79019097AA7D}</ID><ParentID /><Name>Process Agents</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{65B26C46-C286-45d8-88AE-2E16774F0DAB}', 1, '', 'Agent Groups', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{65B26C46-C286-45d8-88AE-2E16774F0DAB}</ID><ParentID /><Name>Agent Groups</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{7A6D4D66-90FF-404D-807B-97C403F6198A}', 1, '', 'Meta Workflows', 'BelveNex.Constructs.v11.FolderConstruct', '<FolderConstruct><ID>{7A6D4D66-90FF-404D-807B-97C403F6198A}</ID><ParentID /><Name>Meta Workflows</Name><Type>Folder</Type><Enabled>true</Enabled><CreatedBy>{6AD627E8-373B-4104-81B7-9670A9D2F430}</CreatedBy><CompletionState>0</CompletionState></FolderConstruct>'),
('{6AD627E8-373B-4104-81B7-9670A9D2F430}', 7, '{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}', 'Administrator', 'BelveNex.Constructs.v11.UserConstruct', '<UserConstruct><ID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</ID><ParentID>{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}</ParentID><Name>Administrator</Name><Type>User</Type><Enabled>true</Enabled><CompletionState>0</CompletionState><Password>8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918</Password><LockedOutOn>0001-01-01T00:00:00</LockedOutOn></UserConstruct>'),
('{3E1C5B9A-2F47-4D6B-9C08-6A2D7E4F1B35}', 0, '', '', 'BelveNex.Constructs.v11.SystemPermissionsConstruct', '<SystemPermissionsConstruct><ID>{3E1C5B9A-2F47-4D6B-9C08-6A2D7E4F1B35}</ID><ParentID /><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><SystemPermissionType>AccessSystemInformation</SystemPermissionType><SystemPermissionType>ModifySystemSettings</SystemPermissionType><SystemPermissionType>Administrator</SystemPermissionType><SystemPermissionType>ManageLicenseKeys</SystemPermissionType><SystemPermissionType>ToggleServerTriggering</SystemPermissionType><SystemPermissionType>ModifyRevisionManagement</SystemPermissionType></Permissions></SystemPermissionsConstruct>'),
('{DBD8B4E7-2E8D-4B1A-B896-2C2648E34DD5}', 0, '{589D12C2-1282-4466-B7E3-FE547509AF31}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{DBD8B4E7-2E8D-4B1A-B896-2C2648E34DD5}</ID><ParentID>{589D12C2-1282-4466-B7E3-FE547509AF31}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{D9BD870C-C950-478F-B7F2-F42FAC83BF9B}', 0, '{E893A7FD-2758-4315-9181-93F8728332E5}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{D9BD870C-C950-478F-B7F2-F42FAC83BF9B}</ID><ParentID>{E893A7FD-2758-4315-9181-93F8728332E5}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{D6E9D86A-48B8-497B-990F-C384B1C891F6}', 0, '{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{D6E9D86A-48B8-497B-990F-C384B1C891F6}</ID><ParentID>{5B00CA35-3EFB-41ea-95C0-D8B50B9BFA9F}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{69ED360D-77E3-4F47-8FE7-8BCDC1CFEC3F}', 0, '{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{69ED360D-77E3-4F47-8FE7-8BCDC1CFEC3F}</ID><ParentID>{8E19BEB0-9625-4810-AF6E-5EAD7069E83C}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{778C48EB-CB53-4429-BFC9-D1248C7775F7}', 0, '{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{778C48EB-CB53-4429-BFC9-D1248C7775F7}</ID><ParentID>{CF0A8EFD-08A7-47b1-9A2A-335B743D284A}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{395A78D9-8A50-4B17-B9C8-B1146C72D035}', 0, '{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{395A78D9-8A50-4B17-B9C8-B1146C72D035}</ID><ParentID>{E6B6C664-3B87-43a1-AD19-4B60191B8F3C}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{72F3E138-3A31-4408-B4C6-F5C2DC32FFFD}', 0, '{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{72F3E138-3A31-4408-B4C6-F5C2DC32FFFD}</ID><ParentID>{A5B6AF52-5DAC-45a0-8B26-602E3E3BBC59}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{FF1A4A7C-FA26-42CD-91DD-B07B744344DA}', 0, '{84334DCF-3643-4988-83CA-79019097AA7D}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{FF1A4A7C-FA26-42CD-91DD-B07B744344DA}</ID><ParentID>{84334DCF-3643-4988-83CA-79019097AA7D}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{AA579600-9081-485F-938A-72BD40D53A80}', 0, '{65B26C46-C286-45d8-88AE-2E16774F0DAB}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{AA579600-9081-485F-938A-72BD40D53A80}</ID><ParentID>{65B26C46-C286-45d8-88AE-2E16774F0DAB}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{DF954CB3-6871-4108-BC0F-9AB62A354B28}', 0, '{F910794D-0969-409d-9096-BB9A5BF3D5FE}', '', 'BelveNex.Constructs.v11.ItemPermissionsConstruct', '<ItemPermissionsConstruct><ID>{DF954CB3-6871-4108-BC0F-9AB62A354B28}</ID><ParentID>{F910794D-0969-409d-9096-BB9A5BF3D5FE}</ParentID><GroupID>{6AD627E8-373B-4104-81B7-9670A9D2F430}</GroupID><Permissions><ItemPermissionType>FullControl</ItemPermissionType></Permissions></ItemPermissionsConstruct>'),
('{F910794D-0969-409d-9096-BB9A5BF3D5FE}', 0, '', '', 'BelveNex.Constructs.v11.ServerPropertiesConstruct', '<ServerPropertiesConstruct><ID>{F910794D-0969-409d-9096-BB9A5BF3D5FE}</ID><ParentID /><UseSSL>false</UseSSL><CertStoreLocation>LocalMachine</CertStoreLocation><CertStoreName>My</CertStoreName><CertSearchType>FindBySubjectName</CertSearchType><CertSearchValue /><EnableLockout>false</EnableLockout><AttemptCount>5</AttemptCount><AttemptPeriod>10</AttemptPeriod><LockoutPeriod>30</LockoutPeriod><DisableConcurrentLogin>false</DisableConcurrentLogin><EnableTimeout>false</EnableTimeout><TimeoutPeriod>30</TimeoutPeriod><TimeoutUserIDs /><DefaultStaging>0</DefaultStaging><VersionBehavior>Manual</VersionBehavior><Constants /><MaximumLogEntrySize>0</MaximumLogEntrySize><GlobalTriggering>true</GlobalTriggering></ServerPropertiesConstruct>')
ON CONFLICT ("ID") DO NOTHING;
