-- Schema and seed of the transport site's database; the start script loads it anew each time.
DROP TABLE IF EXISTS Widgets, UserSessions, ShiftRoster, Vehicles, Employees, Users, Organisations;

CREATE TABLE Organisations (
  OrgId BIGINT PRIMARY KEY, OrgName VARCHAR(100) NOT NULL,
  MorningPeakFrom TIME NOT NULL, MorningPeakTo TIME NOT NULL, EveningPeakFrom TIME NOT NULL, EveningPeakTo TIME NOT NULL,
  PeakSpeed DOUBLE NOT NULL, NonPeakSpeed DOUBLE NOT NULL);

CREATE TABLE Users (
  UserId INT PRIMARY KEY, UserName VARCHAR(50) NOT NULL UNIQUE, UserGroupId INT NOT NULL,
  OrgId BIGINT NOT NULL REFERENCES Organisations (OrgId), IsAdmin BOOLEAN NOT NULL DEFAULT FALSE);

CREATE TABLE UserSessions (SessionId VARCHAR(100) PRIMARY KEY, UserId INT NOT NULL REFERENCES Users (UserId));

CREATE TABLE Employees (
  EmployeeId BIGINT PRIMARY KEY, OrgId BIGINT NOT NULL REFERENCES Organisations (OrgId), EmployeeName VARCHAR(100) NOT NULL,
  Latitude DOUBLE NOT NULL, Longitude DOUBLE NOT NULL);

CREATE TABLE Vehicles (
  VehicleId BIGINT PRIMARY KEY, OrgId BIGINT NOT NULL REFERENCES Organisations (OrgId), RegistrationNo VARCHAR(20) NOT NULL,
  RatePerKM DOUBLE NOT NULL, StartLatitude DOUBLE NOT NULL, StartLongitude DOUBLE NOT NULL);

-- One row per employee and shift; VehicleId and SequenceNo are the employee's allocation.
CREATE TABLE ShiftRoster (
  EmployeeId BIGINT NOT NULL REFERENCES Employees (EmployeeId), ShiftDate DATE NOT NULL, ShiftIn TIME NOT NULL, ShiftOut TIME NOT NULL,
  TripMode VARCHAR(10) NOT NULL, VehicleId BIGINT REFERENCES Vehicles (VehicleId), SequenceNo INT,
  PRIMARY KEY (EmployeeId, ShiftDate, TripMode));

CREATE TABLE Widgets (
  UserId INT NOT NULL REFERENCES Users (UserId), WidgetId VARCHAR(50) NOT NULL,
  ColumnNo INT NOT NULL, OrderNo INT NOT NULL, Collapsed INT NOT NULL, PRIMARY KEY (UserId, WidgetId));

INSERT INTO Organisations VALUES (1, 'City Office', '07:00', '10:00', '17:00', '20:00', 20, 40);
INSERT INTO Users VALUES (1, 'planner', 2, 1, FALSE), (2, 'admin', 1, 1, TRUE);
INSERT INTO Employees VALUES
  (101, 1, 'Asha Rao', 12.9352, 77.6245), (102, 1, 'Vikram Shetty', 12.9279, 77.6271), (103, 1, 'Meera Iyer', 12.9166, 77.6101),
  (104, 1, 'Rahul Nair', 13.0358, 77.597), (105, 1, 'Divya Menon', 13.0285, 77.5895), (106, 1, 'Karthik Gowda', 13.0206, 77.6479);
INSERT INTO Vehicles VALUES (1, 1, 'KA01AB1234', 12, 12.9716, 77.5946), (2, 1, 'KA01CD5678', 15, 12.9889, 77.5741);
INSERT INTO ShiftRoster VALUES
  (101, '2026-12-01', '08:00', '17:00', 'Pickup', 1, 0), (102, '2026-12-01', '08:00', '17:00', 'Pickup', 1, 1),
  (103, '2026-12-01', '08:00', '17:00', 'Pickup', 1, 2), (104, '2026-12-01', '08:00', '17:00', 'Pickup', 2, 0),
  (105, '2026-12-01', '08:00', '17:00', 'Pickup', 2, 1), (106, '2026-12-01', '08:00', '17:00', 'Pickup', 2, 2);
