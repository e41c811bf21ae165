-- Users of the absence module's sample (passwords: SHA-256 of Hanna2024, Ida2024): hanna (employee 11, a superior), ida (employee 12, left the company).
INSERT INTO LXG_USER VALUES (11, 'hanna', 'e3d0793519179316190d7954fdb7112fe189a987c964afae70c55a90b926c352', 1, 0);
INSERT INTO LXG_USER VALUES (12, 'ida', '84d18cb096ac4ec7d6687de5b0d3e86759587e8adb5ab068ec97c7d7ef045e0a', 1, 0);
INSERT INTO USER_COMPANY VALUES (11, 1), (12, 1);
