-- Company database of the suite stand-in (F<id>/LxCompany.db): employees and their entries and exits.
PRAGMA journal_mode = WAL;
CREATE TABLE EMPLOYEE (ID INTEGER PRIMARY KEY, NUMBER TEXT, FIRST_NAME TEXT, LAST_NAME TEXT, USER_ID INTEGER NULL);
CREATE TABLE LX_MIT_EINAUSTR (lid_Mitarbeiter INTEGER NOT NULL, datEintritt TEXT NOT NULL, datAustritt TEXT NULL);

INSERT INTO EMPLOYEE VALUES (1, '1001', 'Anna', 'Albers', 1);
INSERT INTO EMPLOYEE VALUES (2, '1002', 'Bernd', 'Brandt', 2);
INSERT INTO EMPLOYEE VALUES (3, '1003', 'Dora', 'Dietz', 4);
INSERT INTO EMPLOYEE VALUES (4, '1004', 'Dora', 'Dietz-Ludwig', 4);
INSERT INTO EMPLOYEE VALUES (5, '1005', 'Emil', 'Engel', 5);
INSERT INTO EMPLOYEE VALUES (6, '1006', 'Frieda', 'Fuchs', NULL);
INSERT INTO EMPLOYEE VALUES (7, '1007', 'Gustav', 'Graf', NULL);

-- Gustav left the company
INSERT INTO LX_MIT_EINAUSTR VALUES (1, '2015-04-01', NULL), (2, '2016-01-01', NULL), (3, '2018-05-01', NULL), (4, '2018-05-01', NULL),
  (5, '2019-09-01', NULL), (6, '2020-02-01', NULL), (7, '2012-01-01', '2022-12-31');
