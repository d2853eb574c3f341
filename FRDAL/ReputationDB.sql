-- The certificate DB (ReputationDB.sdf beside FRDAL.dll): schema and seed rows.
-- Category ids equal FR.Entities.Enum.CertificateCategory.
CREATE TABLE tbl_CertificateCategory (
  fld_Id INTEGER PRIMARY KEY,
  fld_Name NVARCHAR(100) NOT NULL,
  fld_Description NVARCHAR(200));
CREATE TABLE tbl_Certificate (
  fld_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  fld_Signer NVARCHAR(100) NOT NULL COLLATE NOCASE,
  fld_Thumbprint NVARCHAR(40),
  fld_CertificateCategoryId INT NOT NULL REFERENCES tbl_CertificateCategory(fld_Id));

INSERT INTO tbl_CertificateCategory VALUES (0, 'Unknown', 'Not known to be good or bad');
INSERT INTO tbl_CertificateCategory VALUES (1, 'Bad', 'Signs malicious files');
INSERT INTO tbl_CertificateCategory VALUES (2, 'Bad root', 'Root of certificates that sign malicious files');
INSERT INTO tbl_CertificateCategory VALUES (3, 'Good', 'Signs trusted files');
INSERT INTO tbl_CertificateCategory VALUES (4, 'Good root', 'Root of certificates that sign trusted files');
INSERT INTO tbl_CertificateCategory VALUES (5, 'Self signed', 'Chain does not reach a trusted root');

INSERT INTO tbl_Certificate (fld_Signer, fld_Thumbprint, fld_CertificateCategoryId) VALUES ('Microsoft Corporation', NULL, 3);
INSERT INTO tbl_Certificate (fld_Signer, fld_Thumbprint, fld_CertificateCategoryId) VALUES ('Microsoft Windows', NULL, 3);
INSERT INTO tbl_Certificate (fld_Signer, fld_Thumbprint, fld_CertificateCategoryId) VALUES ('Microsoft Root Certificate Authority', NULL, 4);
