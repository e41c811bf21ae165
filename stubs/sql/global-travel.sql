-- Global database of the suite stand-in, travel-expense module: user rights of the travel module (Lannetra.Titan.Rights: 301 Rki, 302 TE, 303 RKR).
-- anna holds all three, bernd only Rki.
INSERT INTO USER_RIGHT VALUES (1, 301, 1), (1, 302, 1), (1, 303, 1), (2, 301, 1);
