-- database S200DB
CREATE TABLE lsysAplicaciones (sysVersion nvarchar(20));
INSERT INTO lsysAplicaciones VALUES ('1.596.000');
CREATE TABLE Empresas (CodigoEmpresa int, Empresa nvarchar(40), CifDni nvarchar(15), CodigoTerritorio int, IdEmpresa nvarchar(36));
INSERT INTO Empresas VALUES (1, 'Gamma SA', 'A22222222', 0, '6f1c3a7e-0000-4000-8000-000000000001');
INSERT INTO Empresas VALUES (2, 'Delta SA', 'A33333333', 0, '6f1c3a7e-0000-4000-8000-000000000002');
CREATE TABLE lsysEmpresaAplicacion (CodigoEmpresa int, CodigoAplicacion nvarchar(3));
INSERT INTO lsysEmpresaAplicacion VALUES (1, 'GES');
INSERT INTO lsysEmpresaAplicacion VALUES (2, 'GES');
CREATE TABLE lsysScripts (sysGrupo int, sysId nvarchar(40), sysCalculoFuente nvarchar(200));
INSERT INTO lsysScripts VALUES (1, 'PROYECTOS', '');
