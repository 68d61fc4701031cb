-- Craft at the bodies, for the models they show there and the per-body mission lists: one row per craft and body (id and parent are the key).
-- launchTime: JD (UTC); semiMajorAxis in AU, angles in degrees, period in days; latitude and longitude in degrees; orbit: distance in body radii.
CREATE TABLE OrbitMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER, launchTime REAL, epoch REAL, period REAL, semiMajorAxis REAL, eccentricity REAL, inclination REAL, ascendingNode REAL, argOfPericenter REAL, meanAnomaly REAL, PRIMARY KEY (id, parent));
CREATE TABLE LandingMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER, launchTime REAL, latitude REAL, longitude REAL, PRIMARY KEY (id, parent));
CREATE TABLE PassingMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER, launchTime REAL, latitude REAL, longitude REAL, orbit REAL, PRIMARY KEY (id, parent));
INSERT INTO OrbitMissionObject VALUES (200903101, 31, 'LRO', 'LRO', 2, 2455001.39722, 2455006.4, 0.0785, 1.19482e-05, 0.0043, 90, 0, 0, 0);
INSERT INTO OrbitMissionObject VALUES (200101401, 4, 'Mars Odyssey', 'MarsOdyssey', 2, 2452007.12664, 2452325.5, 0.0823, 2.5334e-05, 0.0115, 93.2, 0, 270, 0);
INSERT INTO OrbitMissionObject VALUES (201306301, 4, 'MAVEN', 'MAVEN', 2, 2456615.26944, 2456922.6, 0.1875, 4.3881e-05, 0.4608, 75, 0, 0, 0);
INSERT INTO OrbitMissionObject VALUES (199706101, 6, 'Cassini', 'Cassini', 2, 2450736.86319, 2453187.6, 116.6, 0.0303487943, 0.9825, 17, 0, 0, 0);
INSERT INTO OrbitMissionObject VALUES (198908402, 5, 'Galileo', 'Galileo', 2, 2447818.20394, 2450059.4, 199.4, 0.0644594736, 0.9703, 0, 0, 0, 0);
INSERT INTO OrbitMissionObject VALUES (200302201, 4, 'Mars Express', 'MarsExpress', 1, 2452793.23988, 2453029.48, 0.329, 0.0006523455, 0.9612, 60.1, 0, 0, 0);
INSERT INTO OrbitMissionObject VALUES (200504501, 2, 'Venus Express', 'VenusExpress', 1, 2453683.64831, 2453855.567, 1.0083, 0.0002652104, 0.8403, 91.2, 0, 0, 0);
INSERT INTO LandingMissionObject VALUES (196905903, 31, 'Apollo 11 Eagle', 'ApolloLM', 2, 2440419.06389, 0.674, 23.473);
INSERT INTO LandingMissionObject VALUES (201307001, 31, 'Chang''e 3', 'Change3', 8, 2456628.22917, 44.12, -19.51);
INSERT INTO LandingMissionObject VALUES (201804201, 31, 'Chang''e 4', 'Change4', 8, 2458460.26597, -45.444, 177.599);
INSERT INTO LandingMissionObject VALUES (201107001, 4, 'Curiosity', 'Curiosity', 2, 2455892.12639, -4.5895, 137.4417);
INSERT INTO LandingMissionObject VALUES (201804601, 4, 'InSight', 'InSight', 3, 2458243.96182, 4.502, 135.623);
INSERT INTO LandingMissionObject VALUES (197507503, 4, 'Viking 1 Lander', 'VikingLander', 2, 2442645.39028, 22.27, -47.95);
INSERT INTO LandingMissionObject VALUES (199606801, 4, 'Mars Pathfinder', 'Pathfinder', 2, 2450421.79036, 19.13, -33.22);
INSERT INTO LandingMissionObject VALUES (199706103, 63, 'Huygens', 'Huygens', 2, 2453364.5833, -10.3, 167.7);
INSERT INTO LandingMissionObject VALUES (200400603, 1000012, 'Philae', 'Philae', 4, 2453066.80398, -8.0, 121.0);
INSERT INTO PassingMissionObject VALUES (195900801, 31, 'Luna 3', 'Luna3', 1, 2436845.53032, 0, 180, 4);
