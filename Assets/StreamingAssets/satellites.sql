-- Artificial satellites known to the catalogue: NORAD number, model, launch site (Missions/LaunchSites.json), launch time (JD, UTC),
-- rotation of the model (axis x, y, z and angle in degrees).
CREATE TABLE SatelliteObject (noradID INTEGER, modelTag TEXT, launchSiteID INTEGER, launchTime REAL, baseRotationX REAL, baseRotationY REAL, baseRotationZ REAL, baseRotationAngle REAL);
INSERT INTO SatelliteObject VALUES (25544, 'ISS', 1, 2451137.7778, 0, 0, 1, 0);
INSERT INTO SatelliteObject VALUES (20580, 'Hubble', 2, 2448006.0229, 0, 0, 1, 0);
INSERT INTO SatelliteObject VALUES (25994, 'Terra', 3, 2451531.2903, 0, 0, 1, 0);
-- Standard visual magnitudes of satellites (none listed yet).
CREATE TABLE SatelliteMagnitude (noradID INTEGER, stdmag REAL);
