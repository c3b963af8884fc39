-- Schema of the fixed-assets module: the tables the table managers query and the procedure
-- PL_Consecutivo. T-SQL for SQL Server; the stand-in in stubs/SqlServer runs it too.

CREATE TABLE Empresas (
    ID int NOT NULL,
    Nombre varchar(100),
    Cedula_Juridica varchar(30),
    Telefono varchar(30),
    Fax varchar(30),
    Direccion varchar(200),
    EMail varchar(100)
);

CREATE TABLE Monedas (
    ID int NOT NULL,
    Empresa int,
    Nombre varchar(50),
    Nombre_Corto varchar(10),
    Descripcion varchar(100),
    Es_Base bit NOT NULL DEFAULT 0
);

CREATE TABLE Pl_Areas (
    Id int NOT NULL,
    Descripcion varchar(100)
);

CREATE TABLE PL_Area_Empresa (
    Area int NOT NULL,
    Empresa int NOT NULL
);

CREATE TABLE PL_Departamentos (
    Id int NOT NULL,
    Empresa int NOT NULL,
    Area int,
    Descripcion varchar(100)
);

CREATE TABLE pl_empleados (
    Empresa int NOT NULL,
    Empleado int NOT NULL,
    Nombre varchar(50),
    Apellido1 varchar(50),
    Apellido2 varchar(50),
    Estado char(1)
);

CREATE TABLE cxp_proveedores (
    ID int NOT NULL,
    Empresa int NOT NULL,
    Nombre varchar(100),
    Cedula varchar(30)
);

CREATE TABLE AF_Clases (
    id_empresa int NOT NULL,
    id_clase int NOT NULL,
    des_clase varchar(100)
);

CREATE TABLE AF_Tipos (
    Id_Empresa int NOT NULL,
    Id_Tipo int NOT NULL,
    Id_Clase int NOT NULL,
    Des_Tipo varchar(100)
);

CREATE TABLE AF_Sub_Tipos (
    id_empresa int NOT NULL,
    id_sub_tipo int NOT NULL,
    id_tipo int NOT NULL,
    des_subtipo varchar(100)
);

CREATE TABLE AF_Cierre (
    Empresa int NOT NULL,
    Ano int NOT NULL,
    Mes int NOT NULL,
    Usuario varchar(50),
    Usuario_Modifica varchar(50),
    Usuario_Fecha_Actualiza datetime,
    PRIMARY KEY (Empresa, Ano, Mes)
);

CREATE TABLE AF_Contratos (
    Contrato_id int IDENTITY(1,1) NOT NULL,
    Empresa int NOT NULL,
    Numero_Contrato varchar(50),
    Tipo varchar(50),
    Estado_Contrato varchar(20),
    Fecha_contrato datetime,
    Fecha_vencimiento datetime,
    Monto_Contrato decimal(18,2),
    Valor_residual decimal(18,2),
    Observacion varchar(255),
    Descripcion varchar(255),
    Ubicacion varchar(100),
    Usuario_crea varchar(50),
    Usuario_modifica varchar(50),
    Responsable_empleado int,
    Arrendante_id int,
    Moneda int
);

CREATE TABLE AF_Activos_Imagenes (
    Empresa int NOT NULL,
    Contrato_id int,
    Activo_id int,
    URL_Imagen varchar(500),
    Usuario_crea varchar(50),
    Usuario_modifica varchar(50)
);

CREATE TABLE AF_Activos (
    Num_Activo int NOT NULL,
    Num_Anterior varchar(50),
    id_empresa int,
    id_clase int,
    id_tipo int,
    id_sub_tipo int,
    Descripcion varchar(100),
    id_area int,
    id_departamento int,
    Deprecia bit,
    Tipo_Deprecia int,
    Tiempo_Deprecia int,
    Tiempo_Restante int,
    Valor_Rescate float,
    Marca varchar(50),
    Modelo varchar(50),
    Serie varchar(50),
    icono int,
    Num_Factura varchar(50),
    tipo_pago int,
    fecha_compra datetime,
    Fecha_Venc_Pago datetime,
    fecha_ini_dep datetime,
    fecha_ult_dep datetime,
    fecha_ult_reva datetime,
    Fecha_Vent_Liq datetime,
    moneda int,
    val_compra_moneda float,
    valor_compra float,
    valor_actual float,
    Valor_Vent_Liq float DEFAULT 0,
    Dep_Acumulada float DEFAULT 0,
    Dep_Mensual float DEFAULT 0,
    estado varchar(1),
    observacion varchar(255),
    id_prov_ctaBanc int,
    id_proveedor int,
    proveedor varchar(100),
    id_responsable int,
    responsable varchar(120),
    Responsable_ant varchar(120),
    Enviado_Interfaz bit NOT NULL DEFAULT 0,
    Quien_Creo varchar(50),
    Fecha_Creo datetime,
    Quien_Modifico varchar(50),
    Fecha_Modifico datetime,
    FechaCierre datetime,
    AsientoConta int DEFAULT 0,
    Usuario_Modifica varchar(50),
    Usuario_Fecha_Actualiza datetime,
    Orden_id int DEFAULT 0,
    Contrato_id int,
    Contrato_Tipo varchar(50)
);

CREATE TABLE PL_Consecutivos (
    Valor int NOT NULL
);
GO

-- The next number of the module's counter: one row with one int column.
CREATE PROCEDURE PL_Consecutivo
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM PL_Consecutivos) BEGIN INSERT INTO PL_Consecutivos (Valor) VALUES (0); END;
    UPDATE PL_Consecutivos SET Valor = Valor + 1;
    SELECT Valor FROM PL_Consecutivos;
END
GO
