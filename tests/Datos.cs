/*
 * Each instance claims a company number no other test uses, seeds the rows that a contract and its
 * lines refer to, and builds records that point at those rows. The constructor seeds class 1, type
 * 1, subtype 2, the area and department, employee 5, supplier 9 and a base currency. Contrato and
 * Linea only build records, while Guardar saves one through TContrato. Linea needs a contract id,
 * such as the one on the record Guardar returns.
 */
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>Seeds one company's catalogs, employee, supplier and currency, and makes its contracts.</summary>
public sealed class Datos
{
    /// <summary>
    /// The initializer runs once per instance, so Empresa and Area stay fixed for the object's
    /// life.
    /// </summary>
    public int Empresa { get; } = Hosts.NuevaEmpresa();
    /// <summary>
    /// Pl_Areas and PL_Departamentos take no company in their Id, so the id is derived from the
    /// company to keep it distinct. For example, company 101 gives 1011.
    /// </summary>
    public int Area => Empresa * 10 + 1;
    readonly Hosts _h;

    public Datos(Hosts h)
    {
        _h = h;
        int e = Empresa;
        h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 1, "Vehiculos");
        h.Insertar("AF_Tipos", "Id_Empresa, Id_Tipo, Id_Clase, Des_Tipo", e, 1, 1, "Pickup");
        h.Insertar("AF_Sub_Tipos", "id_empresa, id_sub_tipo, id_tipo, des_subtipo", e, 2, 1, "Doble cabina");
        h.Insertar("Pl_Areas", "Id, Descripcion", Area, "Operaciones " + e);
        // The department reuses the area number as its own Id, which is why Linea passes Area for
        // both id_departamento and id_area.
        h.Insertar("PL_Departamentos", "Id, Empresa, Area, Descripcion", Area, e, Area, "Flotilla");
        h.Insertar("pl_empleados", "Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado", e, 5, "Ana", "Ruiz", "Soto", "A");
        h.Insertar("cxp_proveedores", "ID, Empresa, Nombre, Cedula", 9, e, "Arrendadora Central", "3-1");
        // The currency ID equals the company number, which is what Contrato and Linea put in
        // Moneda and moneda.
        h.Insertar("Monedas", "ID, Empresa, Nombre, Nombre_Corto, Descripcion, Es_Base", e, e, "Colon", "CRC", "Colones", true);
    }

    public TREG_Contratos Contrato(string numero) => new TREG_Contratos
    {
        Empresa = Empresa, Numero_Contrato = numero, Tipo = "Financiero", Estado_Contrato = "Vigente",
        Fecha_contrato = new DateTime(2024, 1, 15), Fecha_vencimiento = new DateTime(2027, 1, 15), Monto_Contrato = 150000.75m,
        Valor_residual = 1000m, Observacion = "", Descripcion = "Flotilla " + numero, Ubicacion = "Planta", Usuario_crea = "ana",
        Usuario_modifica = "ana", Responsable_empleado = 5, Arrendante_ID = 9, Moneda = Empresa
    };

    /// <summary>Saves a contract through TContrato and returns it with its Contrato_id read back.</summary>
    public TREG_Contratos Guardar(string numero)
    {
        var contratos = new TContrato(_h.Conexion()) { Cols = Contrato(numero) };
        // If saving fails, the test fails and shows the library's MsgError as the reason.
        Xunit.Assert.True(contratos.Guardar(), contratos.MsgError);
        return contratos.Cols;
    }

    public TREG_Contratos_Detalle Linea(int contrato, string codigo) => new TREG_Contratos_Detalle
    {
        id_empresa = Empresa, Contrato_id = contrato, Num_Anterior = codigo, id_clase = 1, id_tipo = 1, id_sub_tipo = 2,
        Descripcion = "Pickup " + codigo, id_departamento = Area, id_area = Area, Marca = "Toyota", Modelo = "Hilux", Serie = codigo,
        fecha_compra = new DateTime(2024, 2, 10), moneda = Empresa, valor_compra = 30000, valor_actual = 30000, estado = "A",
        observacion = "", id_proveedor = 9, proveedor = "9", id_responsable = 5, responsable = "Ana Ruiz Soto",
        Quien_Creo = "ana", Quien_Modifico = "ana", Contrato_tipo = "Financiero", Valor_Rescate = 1
    };
}
