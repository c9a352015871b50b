-- IXDEZO_Content: the schema and sample rows of the content database.
-- The build makes IXDEZO_Content.accdb (a SQLite file) from this file with sqlite3, run in App_Data.
-- MediaFileData is an attachment field (see stubs/): its files are the rows of Attachments with that
-- AttachmentID, in stored order: the media file from Media/, then its thumbnail from Media/Thumbnails/.
-- Threading.mp4 (topic 8) has no MediaFiles row: a step whose movie is not in the database.

CREATE TABLE Topic (ID INTEGER PRIMARY KEY, MachineType TEXT, MajorGroup TEXT, GroupSeqNumber INTEGER, ContentFolder TEXT, Title TEXT);
CREATE TABLE Steps (TopicID INTEGER, StepNumber INTEGER, Title TEXT, Bullets TEXT, MediaFileName TEXT);
CREATE TABLE KeyWords (ID INTEGER PRIMARY KEY, KeyWord TEXT);
CREATE TABLE Topic_Keyword (TopicID INTEGER, KeyWordID INTEGER);
CREATE TABLE MediaFiles (ID INTEGER PRIMARY KEY, MediaFileName TEXT, MediaFileData ATTACHMENT);
CREATE TABLE Attachments (AttachmentID INTEGER, FileData BLOB);
CREATE TABLE DemoMovies (ID INTEGER PRIMARY KEY, ShortDescription TEXT, LongDescription TEXT, ContentType TEXT, SeqNumber INTEGER, MediaFileID INTEGER);
CREATE VIEW DemoMoviesWithMultiMedia AS
    SELECT DemoMovies.ID AS ID, ShortDescription, LongDescription, ContentType, SeqNumber, MediaFileName, MediaFileData
    FROM DemoMovies INNER JOIN MediaFiles ON DemoMovies.MediaFileID = MediaFiles.ID;

INSERT INTO Topic VALUES
    (1, 'Mill', 'G', 1, 'M04 Setting Tool Offsets', 'Setting Tool Offsets'),
    (2, 'Mill', 'A', 2, 'M02 Jogging the Axes', 'Jogging the Axes'),
    (3, 'Mill', 'A', 1, 'M01 Control Overview', 'Control Overview'),
    (4, 'Mill', 'C', 1, 'M03 Using the DRO', 'Using the DRO'),
    (5, 'Mill', 'H', 1, 'M05 Running a Program', 'Running a Program'),
    (6, 'Lathe', 'A', 1, 'L01 Lathe Control Overview', 'Lathe Control Overview'),
    (7, 'Lathe', 'G', 1, 'L02 Turning Tool Setup', 'Turning Tool Setup'),
    (8, 'Lathe', 'H', 1, 'L03 Threading Cycle', 'Threading Cycle');

INSERT INTO Steps VALUES
    (1, 1, 'Select the tool', 'Press TOOL' || char(10) || char(9) || 'Type the tool number' || char(10) || char(9) || 'Press ENTER' || char(10) || 'The Offset page opens', 'Offset.jpg'),
    (1, 2, 'Touch off', 'Bring the tool down to the part' || char(10) || 'Press TEACH to store the offset' || char(10) || char(9) || 'The offset is the distance to the part', 'ToolOffset.mp4'),
    (1, 3, 'Check the offset', 'Compare with the tool sheet' || char(10) || char(9) || 'Offsets are in the units shown', NULL),
    (2, 1, 'Jog an axis', 'Select the axis' || char(10) || 'Turn the handwheel' || char(10) || char(9) || 'Slow: x1' || char(10) || char(9) || 'Fast: x100' || char(10) || 'Don''t jog into the part', 'Panel.png'),
    (3, 1, 'The front panel', 'Screen above, keys below' || char(10) || 'Soft keys change with the screen', 'Panel.png'),
    (4, 1, 'Read the DRO', 'Positions show in inch or mm' || char(10) || 'Zero an axis with its key', 'Offset.jpg'),
    (5, 1, 'Start the program', 'Load the program' || char(10) || 'Press START', 'Run.mp4'),
    (6, 1, 'The lathe panel', 'Two axes: X and Z' || char(10) || 'Soft keys change with the screen', 'Panel.png'),
    (7, 1, 'Set up the turning tool', 'Mount the tool' || char(10) || 'Set the tool offset' || char(10) || char(9) || 'X from the diameter' || char(10) || char(9) || 'Z from the face', 'Setup.mp4'),
    (8, 1, 'Cut a thread', 'Enter the pitch' || char(10) || 'Run the cycle', 'Threading.mp4');

INSERT INTO KeyWords VALUES (1, 'Basics'), (2, 'Jog'), (3, 'DRO'), (4, 'Tools'), (5, 'Setup'), (6, 'Run');

INSERT INTO Topic_Keyword VALUES
    (3, 1), (2, 1), (2, 2), (4, 3), (4, 2), (1, 4), (1, 5), (5, 6),
    (6, 1), (7, 4), (7, 5), (8, 6);

INSERT INTO MediaFiles VALUES
    (1, 'Setup.mp4', 1), (2, 'Run.mp4', 2), (3, 'ToolOffset.mp4', 3), (4, 'Panel.png', 4), (5, 'Offset.jpg', 5);

INSERT INTO Attachments SELECT MediaFileData, readfile('Media/' || MediaFileName) FROM MediaFiles ORDER BY ID;
INSERT INTO Attachments SELECT MediaFileData, readfile('Media/Thumbnails/' || MediaFileName || '.png') FROM MediaFiles ORDER BY ID;

INSERT INTO DemoMovies VALUES
    (1, 'Running a program', 'Load a program and run it from the first block.', 'Watch Me', 2, 2),
    (2, 'Setting up', 'Set up the machine before the first part.', 'Watch Me', 1, 1),
    (3, 'Tool offsets on the mill', 'Touch off a tool and store its offset.', 'Watch Me Mill', 1, 3),
    (4, 'Running on the mill', 'Run the program and watch the DRO.', 'Watch Me Mill', 2, 2);
