/*
 * Checks the lookup managers a front end fills its lists from. Most follow one pattern: Lista_Web
 * returns a list directly, Listar fills ColsList and reports whether rows were found, and ListKey
 * fills Cols from the key already set on Cols and returns false when nothing matches. Where
 * Lista_Web takes no ParamFilter, it filters by the fields set on Cols. Each test seeds rows under
 * a company number from Hosts.NuevaEmpresa and asserts exact counts, so it relies on that number
 * holding no other rows.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>The catalogs a front end fills its lists from.</summary>
[Collection("hosts")]
public class CatalogosTests
{
    readonly Hosts _h;
    public CatalogosTests(Hosts h) => _h = h;

    [Fact]
    public void Clases_SearchByName_ListById_LookUpByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 1, "Vehiculos");
        _h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 2, "Equipo de computo");
        var clases = new TClases(_h.Conexion());
        // Classes are sorted by description, not by id, so id 2 comes first. The name filter
        // matches inside the text and ignores case, so "HICU" finds only one class.
        Assert.Equal(new[] { "Equipo de computo", "Vehiculos" }, clases.Lista_Web(new ParamFilter { Empresa = e }).Select(c => c.des_clase));
        Assert.Equal(new[] { "Vehiculos" }, clases.Lista_Web(new ParamFilter { Empresa = e, Nombre = "HICU" }).Select(c => c.des_clase));

        var porId = new TClases(_h.Conexion());
        // Listar by Id alone has no company filter and can return other companies' class 2, hence
        // Contains rather than an exact list.
        Assert.True(porId.Listar(new ParamFilter { Id = 2 }));
        Assert.Contains(porId.ColsList, c => c.id_empresa == e && c.des_clase == "Equipo de computo");

        var clave = new TClases(_h.Conexion());
        clave.Cols = new TREG_Clase { id_empresa = e, id_clase = 1 };
        Assert.True(clave.ListKey());
        Assert.Equal("Vehiculos", clave.Cols.des_clase);
        clave.Cols = new TREG_Clase { id_empresa = e, id_clase = 9 };
        // A key with no row makes ListKey return false.
        Assert.False(clave.ListKey());
    }

    [Fact]
    public void Tipos_ByClass_ListByCompany_LookUpByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("AF_Tipos", "Id_Empresa, Id_Tipo, Id_Clase, Des_Tipo", e, 1, 1, "Sedan");
        _h.Insertar("AF_Tipos", "Id_Empresa, Id_Tipo, Id_Clase, Des_Tipo", e, 2, 1, "Pickup");
        _h.Insertar("AF_Tipos", "Id_Empresa, Id_Tipo, Id_Clase, Des_Tipo", e, 3, 2, "Laptop");

        var tipos = new TTipoActivo(_h.Conexion());
        tipos.Cols = new TREG_TipoActivo { Id_Empresa = e, Id_Clase = 1 };
        // Types come back here in id order, 1 then 2, which is not name order, unlike the classes
        // above.
        Assert.Equal(new[] { "Sedan", "Pickup" }, tipos.Lista_Web().Select(t => t.Des_tipo));
        tipos.Cols = new TREG_TipoActivo { Id_Empresa = e, Id_Clase = 2 };
        Assert.Equal(new[] { "Laptop" }, tipos.Lista_Web().Select(t => t.Des_tipo));
        var todos = new TTipoActivo(_h.Conexion());
        Assert.True(todos.Listar(new ParamFilter { Empresa = e }));
        Assert.Equal(3, todos.ColsList.Count);
        var tipo = new TTipoActivo(_h.Conexion());
        tipo.Cols = new TREG_TipoActivo { Id_Empresa = e, Id_Tipo = 3 };
        Assert.True(tipo.ListKey());
        // ListKey by company and type also fills Id_Clase, here 2.
        Assert.Equal(("Laptop", 2), (tipo.Cols.Des_tipo, tipo.Cols.Id_Clase));
    }

    [Fact]
    public void Subtipos_ByType_ListByCompany_LookUpByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("AF_Sub_Tipos", "id_empresa, id_sub_tipo, id_tipo, des_subtipo", e, 1, 2, "Doble cabina");
        _h.Insertar("AF_Sub_Tipos", "id_empresa, id_sub_tipo, id_tipo, des_subtipo", e, 2, 2, "Sencilla");
        _h.Insertar("AF_Sub_Tipos", "id_empresa, id_sub_tipo, id_tipo, des_subtipo", e, 3, 4, "Portatil");
        var subtipos = new TSubTipoActivo(_h.Conexion());
        subtipos.Cols = new TREG_SubTipoActivo { id_empresa = e, id_tipo = 2 };
        // Subtypes are filtered by the id_tipo set on Cols, so type 4's row stays out of type 2's
        // list.
        Assert.Equal(new[] { "Doble cabina", "Sencilla" }, subtipos.Lista_Web().Select(s => s.des_subtipo));
        subtipos.Cols = new TREG_SubTipoActivo { id_empresa = e, id_tipo = 4 };
        Assert.Equal(new[] { "Portatil" }, subtipos.Lista_Web().Select(s => s.des_subtipo));
        var lista = new TSubTipoActivo(_h.Conexion());
        Assert.True(lista.Listar(new ParamFilter { Empresa = e }));
        Assert.Equal(3, lista.ColsList.Count);
        var subtipo = new TSubTipoActivo(_h.Conexion());
        subtipo.Cols = new TREG_SubTipoActivo { id_empresa = e, id_sub_tipo = 2 };
        Assert.True(subtipo.ListKey());
        Assert.Equal("Sencilla", subtipo.Cols.des_subtipo);
        // A company with no subtypes makes Listar return false rather than true with an empty
        // list.
        Assert.False(new TSubTipoActivo(_h.Conexion()).Listar(new ParamFilter { Empresa = Hosts.NuevaEmpresa() }));
    }

    [Fact]
    public void Areas_AssignedToCompany()
    {
        int e = Hosts.NuevaEmpresa();
        // Pl_Areas has no company column, so the ids are derived from the company as e * 10 + n;
        // for e = 7 that gives 71, 72 and 73, which stay clear of other tests' companies.
        _h.Insertar("Pl_Areas", "Id, Descripcion", e * 10 + 1, "Produccion");
        _h.Insertar("Pl_Areas", "Id, Descripcion", e * 10 + 2, "Ventas");
        _h.Insertar("Pl_Areas", "Id, Descripcion", e * 10 + 3, "Sin asignar");
        _h.Insertar("PL_Area_Empresa", "Area, Empresa", e * 10 + 1, e);
        _h.Insertar("PL_Area_Empresa", "Area, Empresa", e * 10 + 2, e);
        // Only areas linked through PL_Area_Empresa are listed, so the unlinked third one is left
        // out, and a company with no links yields an empty list rather than null.
        var areas = new TAreaActivo(_h.Conexion()).Area_Lista(new ParamFilter { Empresa = e });
        Assert.Equal(new[] { "Produccion", "Ventas" }, areas.Select(a => a.Descripcion).OrderBy(d => d));
        Assert.Empty(new TAreaActivo(_h.Conexion()).Area_Lista(new ParamFilter { Empresa = Hosts.NuevaEmpresa() }));
    }

    [Fact]
    public void Departamentos_OfCompanyAndArea_ById_ByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("PL_Departamentos", "Id, Empresa, Area, Descripcion", e * 10 + 1, e, e * 10 + 1, "Mantenimiento");
        _h.Insertar("PL_Departamentos", "Id, Empresa, Area, Descripcion", e * 10 + 2, e, e * 10 + 1, "Ensamble");
        _h.Insertar("PL_Departamentos", "Id, Empresa, Area, Descripcion", e * 10 + 3, e, e * 10 + 2, "Bodega");
        var deptos = new TDepartamentos(_h.Conexion());
        deptos.Cols = new TREG_DepartamentoActivo { Empresa = e, Area = e * 10 + 1 };
        // Departments are sorted by description: Ensamble, id e*10+2, comes before Mantenimiento,
        // id e*10+1.
        Assert.Equal(new[] { "Ensamble", "Mantenimiento" }, deptos.Lista_Web().Select(d => d.Descripcion));
        deptos.Cols = new TREG_DepartamentoActivo { Empresa = e, Area = e * 10 + 2 };
        Assert.Equal(new[] { "Bodega" }, deptos.Lista_Web().Select(d => d.Descripcion));
        var porId = new TDepartamentos(_h.Conexion());
        // Listar by Id alone finds the department with that id, here e*10+2.
        Assert.True(porId.Listar(new ParamFilter { Id = e * 10 + 2 }));
        Assert.Equal("Ensamble", Assert.Single(porId.ColsList).Descripcion);
        var clave = new TDepartamentos(_h.Conexion());
        clave.Cols = new TREG_DepartamentoActivo { Empresa = e, Id = e * 10 + 1 };
        Assert.True(clave.ListKey());
        Assert.Equal("Mantenimiento", clave.Cols.Descripcion);
    }

    [Fact]
    public void Empresas_All_ById_ByTaxId_SecondLookupOnSameInstance()
    {
        int a = Hosts.NuevaEmpresa(), b = Hosts.NuevaEmpresa();
        _h.Insertar("Empresas", "ID, Nombre, Cedula_Juridica, Telefono, Fax, Direccion, EMail", a, "Alfa SA", "3-101-" + a, "2222", "", "San Jose", "a@alfa");
        _h.Insertar("Empresas", "ID, Nombre, Cedula_Juridica, Telefono, Fax, Direccion, EMail", b, "Beta SA", "3-101-" + b, null, null, null, null);
        var empresas = new TEmpresasActivos(_h.Conexion());
        // An empty ParamFilter lists every company, and NULL columns come back as null, not as
        // empty strings.
        var todas = empresas.Empresa_Lista(new ParamFilter());
        Assert.Contains(todas, x => x.Id == a && x.Email == "a@alfa");
        Assert.Contains(todas, x => x.Id == b && x.Email == null && x.Telefono == null);
        // This ListKey takes the id and returns the record; the same instance answers a second
        // lookup for the other company.
        Assert.Equal("Alfa SA", empresas.ListKey(a).Nombre);
        Assert.Equal("Beta SA", empresas.ListKey(b).Nombre);
        Assert.Equal(a, empresas.Consultar_X_Cedula("3-101-" + a).Id);
        Assert.Equal(b, empresas.Consultar_X_Cedula("3-101-" + b).Id);
        // An unknown id gives a record with Id 0 rather than null.
        Assert.Equal(0, empresas.ListKey(-1).Id);
    }

    [Fact]
    public void Monedas_NameContains_ById_ByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("Monedas", "ID, Empresa, Nombre, Nombre_Corto, Descripcion, Es_Base", e, e, "Colon " + e, "CRC", "Colones", true);
        _h.Insertar("Monedas", "ID, Empresa, Nombre, Nombre_Corto, Descripcion, Es_Base", e + 1000, e, "Dolar " + e, "USD", "Dolares", false);
        var monedas = new TMonedas(_h.Conexion());
        // The name search matches inside Nombre; "lon " plus the company number fits only this
        // company's colon row.
        Assert.Equal("CRC", Assert.Single(monedas.Lista_Web(new ParamFilter { Nombre = "lon " + e })).Nombre_Corto);
        var dolar = Assert.Single(monedas.Lista_Web(new ParamFilter { Nombre = "lar " + e }));
        Assert.Equal("USD", dolar.Nombre_Corto);
        var porId = new TMonedas(_h.Conexion());
        Assert.True(porId.Listar(new ParamFilter { Id = e }));
        // The Es_Base column is read into EsBase.
        Assert.True(Assert.Single(porId.ColsList).EsBase);
        var clave = new TMonedas(_h.Conexion());
        clave.Cols = new TREG_Monedas { Empresa = e, ID = e + 1000 };
        Assert.True(clave.ListKey());
        Assert.Equal(("Dolares", false), (clave.Cols.Descripcion, clave.Cols.EsBase));
        // A record taken from Lista_Web can go straight back into Cols for ListKey, which shows
        // that the list rows carry the key fields.
        clave.Cols = dolar;
        Assert.True(clave.ListKey(), clave.MsgError);
    }

    [Fact]
    public void Proveedores_DigitsSearchTheId_TextSearchesInsideTheName()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("cxp_proveedores", "ID, Empresa, Nombre, Cedula", 42, e, "Arrendadora 7 Mares", "1-1");
        _h.Insertar("cxp_proveedores", "ID, Empresa, Nombre, Cedula", 7, e, "Leasing Total", "1-2");
        _h.Insertar("cxp_proveedores", "ID, Empresa, Nombre, Cedula", 8, Hosts.NuevaEmpresa(), "Otra Arrendadora", "1-3");
        var proveedores = new TProveedor(_h.Conexion());
        // All-digit text searches the ID, so "7" finds provider 7, not the one with 7 in its name.
        // Other text matches inside the name regardless of case, and Empresa keeps out the other
        // company's similar name.
        Assert.Equal("Leasing Total", Assert.Single(proveedores.Lista_Web(new ParamFilter { Empresa = e, Nombre = "7" })).Nombre);
        Assert.Equal(42, Assert.Single(proveedores.Lista_Web(new ParamFilter { Empresa = e, Nombre = "arrend" })).ID);
        Assert.Equal(2, proveedores.Lista_Web(new ParamFilter { Empresa = e }).Count);

        var porId = new TProveedor(_h.Conexion());
        Assert.True(porId.Listar(new ParamFilter { Id = 42 }));
        var clave = new TProveedor(_h.Conexion());
        clave.Cols = new TREG_Proveedores { Empresa = e, ID = 7 };
        Assert.True(clave.ListKey());
        Assert.Equal("1-2", clave.Cols.Cedula);
    }

    [Fact]
    public void Responsables_NameSearchStaysInCompany_SoloActivos_ByKey()
    {
        int e = Hosts.NuevaEmpresa(), otra = Hosts.NuevaEmpresa();
        // The name parts carry extra spaces; the full names below come back with single spaces
        // between the parts.
        _h.Insertar("pl_empleados", "Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado", e, 1, "Ana  ", "Ruiz ", "Soto", "A");
        _h.Insertar("pl_empleados", "Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado", e, 2, "Luis", "Mora", "Ruiz", "I");
        _h.Insertar("pl_empleados", "Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado", otra, 3, "Rita", "Ruiz", "Vega", "A");

        var responsables = new TResponsable(_h.Conexion());
        // The search matches either surname and stays within company e: employee 2 has the text as
        // second surname, while employee 3 belongs to another company. Inactive employee 2, Estado
        // "I", is included unless SoloActivos is set.
        var ruiz = responsables.Lista_Web(new ParamFilter { Empresa = e, Nombre = "ruiz" });
        Assert.Equal(new[] { 1, 2 }, ruiz.Select(r => r.Responsable_empleado));
        Assert.Equal("Ana Ruiz Soto", ruiz[0].Responsable_Nombre);
        var activos = responsables.Lista_Web(new ParamFilter { Empresa = e, Nombre = "ruiz", SoloActivos = true });
        Assert.Equal(1, Assert.Single(activos).Responsable_empleado);

        var lista = new TResponsable(_h.Conexion());
        Assert.True(lista.Listar(new ParamFilter { Empresa = e }), lista.MsgError);
        Assert.Equal(new[] { "Ana Ruiz Soto", "Luis Mora Ruiz" }, lista.ColsList.Select(r => r.Responsable_Nombre));
        var clave = new TResponsable(_h.Conexion());
        clave.Cols = new TREG_Responsable { Empresa = otra, Responsable_empleado = 3 };
        // ListKey uses the company set in Cols, so an employee of another company is found too.
        Assert.True(clave.ListKey());
        Assert.Equal("Rita", clave.Cols.Nombre);
    }
}
