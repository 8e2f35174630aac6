-- Stand-in data: the gateway's five services (the gateway stand-in) and the firms' SMS permission.
INSERT INTO Services (Servicename, Url) VALUES ('MUTLUSMSSORGUORJ', 'http://127.0.0.1:8781/smsorig');
INSERT INTO Services (Servicename, Url) VALUES ('MUTLUSMSSORGUKONTOR', 'http://127.0.0.1:8781/smskredi');
INSERT INTO Services (Servicename, Url) VALUES ('MUTLUSMSSEND', 'http://127.0.0.1:8781/smspack');
INSERT INTO Services (Servicename, Url) VALUES ('MUTLUSMSRAPOR', 'http://127.0.0.1:8781/smsrapor');
INSERT INTO Services (Servicename, Url) VALUES ('MUTLUKARALISTE', 'http://127.0.0.1:8781/blacklist');
INSERT INTO FirmSms (SmsUser, Pasif) VALUES ('demo', 0);
INSERT INTO FirmSms (SmsUser, Pasif) VALUES ('pasif', 1);
