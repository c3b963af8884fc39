/*
 * Drives TContratoDetalle.Validacion_Masiva with DataSets shaped like the front end's work table,
 * then checks the outcome by reloading the contract's lines through TContrato.ListKey. Action 0
 * replaces a contract's lines with the upload; action 1 updates lines whose code is already on the
 * contract and adds the rest. Rows that fail validation come back in the manager's _Data "Errores"
 * table keyed by their upload code. When any row fails, nothing from that upload is written, valid
 * rows included.
 */
using System.Data;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>Bulk upload of a contract's asset lines.</summary>
[Collection("hosts")]
public class CargaMasivaTests
{
    readonly Hosts _h;
    public CargaMasivaTests(Hosts h) => _h = h;

    /// <summary>The upload as the front end sends it: the work table's columns, in its order.</summary>
    static DataSet Carga(Datos d, int contrato, params (string Codigo, string Clase, string Tipo, string Subtipo, string Area, string Depto, string Responsable)[] filas)
    {
        // Columns are added in the work table's order because Rows.Add below fills them by
        // position; every row gets the same purchase data and starts with Error false and an empty
        // MsgError.
        var t = new DataTable("Carga");
        foreach (var (name, type) in new[] { ("id_empresa", typeof(int)), ("contrato_id", typeof(int)), ("Num_Activo", typeof(string)), ("Descripcion", typeof(string)),
            ("Clase", typeof(string)), ("Tipo", typeof(string)), ("Subtipo", typeof(string)), ("Area", typeof(string)), ("Departamento", typeof(string)),
            ("Marca", typeof(string)), ("Modelo", typeof(string)), ("Serie", typeof(string)), ("Fecha_Compra", typeof(DateTime)), ("Valor_Compra", typeof(decimal)),
            ("Observacion", typeof(string)), ("Responsable", typeof(string)), ("Error", typeof(bool)), ("MsgError", typeof(string)) })
            t.Columns.Add(name, type);
        // The upload code goes into Num_Activo. After saving it shows up as the line's
        // Num_Anterior, and the line gets a new Num_Activo of its own.
        foreach (var f in filas)
            t.Rows.Add(d.Empresa, contrato, f.Codigo, "Carga " + f.Codigo, f.Clase, f.Tipo, f.Subtipo, f.Area, f.Depto, "Toyota", "Hilux", "S-" + f.Codigo,
                new DateTime(2024, 3, 20), 12500.5m, "cargado", f.Responsable, false, "");
        var ds = new DataSet();
        ds.Tables.Add(t);
        return ds;
    }

    /// <summary>
    /// The fields follow the order in which Carga reads its tuples: code, class, type, subtype,
    /// area, department, responsible. The area text carries the company number, and the responsible
    /// is written surnames first; the RES row in the invalid-rows test shows that the
    /// given-name-first form is refused.
    /// </summary>
    static (string, string, string, string, string, string, string) Valida(Datos d, string codigo) =>
        (codigo, "Vehiculos", "Pickup", "Doble cabina", "Operaciones " + d.Empresa, "Flotilla", "Ruiz Soto Ana");

    List<TREG_Contratos_Detalle> Lineas(Datos d, int contrato)
    {
        // ListKey still returns true for a contract with no lines and leaves Detalle empty, which
        // the empty-list checks rely on.
        var carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = contrato } };
        Assert.True(carga.ListKey(), carga.MsgError);
        return carga.Cols.Detalle;
    }

    [Fact]
    public void CargaMasiva_Action0_ReplacesTheLines()
    {
        var d = new Datos(_h);
        var contrato = d.Guardar("M-" + d.Empresa);
        var otro = d.Guardar("M2-" + d.Empresa);
        // Adds a second active employee to the same company; the saved line must still resolve to
        // employee 5.
        _h.Insertar("pl_empleados", "Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado", d.Empresa, 6, "Luis", "Mora", "Vega", "A");
        Assert.True(new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(contrato.Contrato_id, "VIEJA") }.Insert());
        Assert.True(new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(otro.Contrato_id, "OTRA") }.Insert());

        var carga = new TContratoDetalle(_h.Conexion());
        Assert.True(carga.Validacion_Masiva(Carga(d, contrato.Contrato_id, Valida(d, "N-1"), Valida(d, "N-2")), 0, "ana"), carga.MsgError);
        Assert.Empty(carga._Data.Tables["Errores"].Rows);

        var lineas = Lineas(d, contrato.Contrato_id).OrderBy(l => l.Num_Anterior).ToList();
        Assert.Equal(new[] { "N-1", "N-2" }, lineas.Select(l => l.Num_Anterior));
        var l1 = lineas[0];
        // The upload has no provider or contract-type column, so provider 9 and the contract type
        // come from outside it. The surnames-first responsible text resolves to employee 5 and is
        // stored given name first. fecha_ult_dep falls one month before the purchase date with the
        // day kept, and the decimal Valor_Compra comes back as a double.
        Assert.Equal((9, 5, "Ana Ruiz Soto", new DateTime(2024, 3, 20), new DateTime(2024, 2, 20), 12500.5, "Financiero"),
            (l1.id_proveedor, l1.id_responsable, l1.responsable, l1.fecha_compra, l1.fecha_ult_dep, l1.valor_compra, l1.Contrato_tipo));
        Assert.NotEqual(lineas[0].Num_Activo, lineas[1].Num_Activo);
        Assert.Equal("OTRA", Assert.Single(Lineas(d, otro.Contrato_id)).Num_Anterior);
        // Three rows in AF_Activos for the company: the two new lines and the other contract's
        // line, so the replaced line was deleted, not kept.
        Assert.Equal(3, _h.Valor("SELECT COUNT(*) FROM AF_Activos WHERE id_empresa = @v0", d.Empresa));
    }

    [Fact]
    public void CargaMasiva_InvalidRows_ComeBackInErrores_AndChangeNothing()
    {
        var d = new Datos(_h);
        var contrato = d.Guardar("E-" + d.Empresa);
        var v = Valida(d, "X");
        // Each bad row changes exactly one field of a valid row, so each message can be traced to
        // a single check.
        var ds = Carga(d, contrato.Contrato_id,
            Valida(d, "OK"),
            ("CLA", "Barcos", v.Item3, v.Item4, v.Item5, v.Item6, v.Item7),
            ("TIP", v.Item2, "Sedan", v.Item4, v.Item5, v.Item6, v.Item7),
            ("SUB", v.Item2, v.Item3, "Sencilla", v.Item5, v.Item6, v.Item7),
            ("ARE", v.Item2, v.Item3, v.Item4, "Nada", v.Item6, v.Item7),
            ("DEP", v.Item2, v.Item3, v.Item4, v.Item5, "Nada", v.Item7),
            ("RES", v.Item2, v.Item3, v.Item4, v.Item5, v.Item6, "Ana Ruiz Soto"));
        var carga = new TContratoDetalle(_h.Conexion());
        // With invalid rows the call still returns true with an empty MsgError; the failures show
        // up only in Errores.
        Assert.True(carga.Validacion_Masiva(ds, 0, "ana"), carga.MsgError);
        Assert.Equal("", carga.MsgError);

        var errores = carga._Data.Tables["Errores"].AsEnumerable().ToDictionary(r => r.Field<string>("Num_Activo"), r => r.Field<string>("MsgError"));
        Assert.Equal(new[] { "ARE", "CLA", "DEP", "RES", "SUB", "TIP" }, errores.Keys.OrderBy(k => k));
        Assert.StartsWith("La clase", errores["CLA"]);
        Assert.StartsWith("El tipo", errores["TIP"]);
        Assert.StartsWith("El subtitpo", errores["SUB"]);
        Assert.StartsWith("El área", errores["ARE"]);
        Assert.StartsWith("El departamento", errores["DEP"]);
        Assert.StartsWith("El Responsable", errores["RES"]);
        // The valid OK row was not saved either: one invalid row blocks the whole upload.
        Assert.Empty(Lineas(d, contrato.Contrato_id));

        // The corrected file, uploaded again through the same manager.
        Assert.True(carga.Validacion_Masiva(Carga(d, contrato.Contrato_id, Valida(d, "OK")), 0, "ana"), carga.MsgError);
        // Errores is rebuilt on each call, so the earlier six rows don't carry over into this run
        // on the same manager.
        Assert.Empty(carga._Data.Tables["Errores"].Rows);
        Assert.Single(Lineas(d, contrato.Contrato_id));
    }

    [Fact]
    public void CargaMasiva_Action1_UpdatesKnownCodes_AddsNewOnes_FlagsCodesOfAnotherContract()
    {
        var d = new Datos(_h);
        var contrato = d.Guardar("U-" + d.Empresa);
        var otro = d.Guardar("O-" + d.Empresa);
        Assert.True(new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(contrato.Contrato_id, "K-1") }.Insert());
        Assert.True(new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(otro.Contrato_id, "AJENO") }.Insert());

        var carga = new TContratoDetalle(_h.Conexion());
        Assert.True(carga.Validacion_Masiva(Carga(d, contrato.Contrato_id, Valida(d, "K-1"), Valida(d, "K-2")), 1, "luis"), carga.MsgError);
        Assert.Empty(carga._Data.Tables["Errores"].Rows);
        var lineas = Lineas(d, contrato.Contrato_id).OrderBy(l => l.Num_Anterior).ToList();
        Assert.Equal(new[] { "K-1", "K-2" }, lineas.Select(l => l.Num_Anterior));
        // The known code K-1 was updated in place: its description comes from the upload and
        // Usuario_Modifica from the user argument.
        Assert.Equal(("Carga K-1", "luis"), (lineas[0].Descripcion, lineas[0].Usuario_Modifica));

        var ajeno = new TContratoDetalle(_h.Conexion());
        Assert.True(ajeno.Validacion_Masiva(Carga(d, contrato.Contrato_id, Valida(d, "AJENO"), Valida(d, "K-3")), 1, "luis"), ajeno.MsgError);
        var fila = Assert.Single(ajeno._Data.Tables["Errores"].AsEnumerable());
        // A code already held by another contract is refused with a message naming that contract's
        // id. K-3 was valid, yet the line count stays 2, so nothing from this upload was written.
        Assert.Equal("El código del Activo AJENO ya existe en el detalle y está asociado al contrato " + otro.Contrato_id, fila.Field<string>("MsgError"));
        Assert.Equal(2, Lineas(d, contrato.Contrato_id).Count);
        Assert.Single(Lineas(d, otro.Contrato_id));
    }

    [Fact]
    public void CargaMasiva_TwoUsersAtOnce_EachLoadKeepsItsOwnRows()
    {
        var usuarios = new[] { new Datos(_h), new Datos(_h) };
        var contratos = usuarios.Select(d => d.Guardar("P-" + d.Empresa)).ToArray();
        // The barrier holds both tasks until each has built its DataSet, so the two
        // Validacion_Masiva calls start together, each on its own connection and manager.
        var inicio = new Barrier(2);
        var cargas = Enumerable.Range(0, 2).Select(i => Task.Run(() =>
        {
            var carga = new TContratoDetalle(_h.Conexion());
            var ds = Carga(usuarios[i], contratos[i].Contrato_id, Valida(usuarios[i], "U" + i + "-1"), Valida(usuarios[i], "U" + i + "-2"));
            inicio.SignalAndWait();
            return (carga.Validacion_Masiva(ds, 0, "ana"), carga.MsgError);
        })).ToArray();
        for (int i = 0; i < 2; i++)
        {
            // Result waits for each task. Each load must succeed and leave its contract with
            // exactly its own two codes, none of the other's.
            Assert.Equal((true, ""), cargas[i].Result);
            Assert.Equal(new[] { "U" + i + "-1", "U" + i + "-2" }, Lineas(usuarios[i], contratos[i].Contrato_id).Select(l => l.Num_Anterior).OrderBy(c => c));
        }
    }

    [Fact]
    public void CargaMasiva_EmptyUpload_ReturnsFalseWithMessage()
    {
        var d = new Datos(_h);
        var carga = new TContratoDetalle(_h.Conexion());
        // An upload whose table has no rows returns false and sets a message.
        Assert.False(carga.Validacion_Masiva(Carga(d, 1), 0, "ana"));
        Assert.NotEqual("", carga.MsgError);
    }
}
