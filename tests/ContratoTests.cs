/*
 * Covers TContrato and TContratoDetalle against the hosts' database. Contracts are saved through
 * Datos.Guardar, loaded with ListKey, which fills Cols with joined names and the Detalle lines,
 * then listed, changed and deleted; file-link rows and single asset lines are covered too. Lines
 * are added with TContratoDetalle.Insert and checked by reloading the contract. Parallel saves
 * show that each save reads back its own id, and contracts sharing a number in two companies stay
 * apart.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>Lease contracts, their file links and their asset lines.</summary>
[Collection("hosts")]
public class ContratoTests
{
    readonly Hosts _h;
    public ContratoTests(Hosts h) => _h = h;

    [Fact]
    public void Contrato_Save_LoadWithNamesAndLines_List_Change_Delete()
    {
        var d = new Datos(_h);
        var primero = d.Guardar("C-" + d.Empresa + "-1");
        var segundo = d.Guardar("C-" + d.Empresa + "-2");
        // Contract ids are consecutive: each save takes the next one.
        Assert.Equal(primero.Contrato_id + 1, segundo.Contrato_id);
        var linea = new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(primero.Contrato_id, "P-1") };
        Assert.True(linea.Insert(), linea.MsgError);

        var carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = primero.Contrato_id } };
        Assert.True(carga.ListKey(), carga.MsgError);
        // ListKey resolves names from other tables: provider name, currency symbol and responsible
        // name.
        Assert.Equal(("Arrendadora Central", "CRC", "Ana Ruiz Soto", 150000.75m), (carga.Cols.Arrendante_Nombre, carga.Cols.MonedaSimbolo, carga.Cols.Responsable_Nombre, carga.Cols.Monto_Contrato));
        var detalle = Assert.Single(carga.Cols.Detalle);
        // Each detail line carries the catalog descriptions, the area text with the company
        // number, provider 9 and the purchase value in the contract's currency.
        Assert.Equal(("P-1", "Vehiculos", "Doble cabina", "Operaciones " + d.Empresa, 9, 30000.0), (detalle.Num_Anterior, detalle.Descripcion_clase, detalle.Descripcion_subtipo, detalle.Descripcion_area, detalle.id_proveedor, detalle.val_compra_moneda));

        var lista = new TContrato(_h.Conexion());
        Assert.True(lista.Listar(new ParamFilter { Numero = primero.Numero_Contrato }), lista.MsgError);
        Assert.Equal("Arrendadora Central", Assert.Single(lista.ColsList).Arrendante_Nombre);
        // An empty filter covers every company's contracts and returns true as long as any exist.
        Assert.True(new TContrato(_h.Conexion()).Listar(new ParamFilter()));
        var web = new TContrato(_h.Conexion());
        // Lista_Web takes the company id and returns its contracts in id order.
        Assert.Equal(new[] { primero.Contrato_id, segundo.Contrato_id }, web.Lista_Web(d.Empresa).Select(c => c.Contrato_id));
        Assert.Equal(2, web.Lista_Web(d.Empresa).Count);

        // The same manager loads another contract: only that contract's lines.
        var tercero = d.Guardar("C-" + d.Empresa + "-3");
        Assert.True(new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(tercero.Contrato_id, "P-3") }.Insert());
        // Reusing the manager replaces Detalle with the new contract's lines rather than adding
        // them to the old ones.
        carga.Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = tercero.Contrato_id };
        Assert.True(carga.ListKey(), carga.MsgError);
        Assert.Equal("P-3", Assert.Single(carga.Cols.Detalle).Num_Anterior);

        // Another company holds a contract with the same number; changing and deleting leave it alone.
        var otra = new Datos(_h);
        var ajeno = otra.Guardar(segundo.Numero_Contrato);

        var cambio = new TContrato(_h.Conexion()) { Cols = d.Contrato(segundo.Numero_Contrato) };
        cambio.Cols.Estado_Contrato = "Vencido";
        // Modificar acts within d's company, so the other company's contract with the same number
        // still reads Vigente further down.
        Assert.True(cambio.Modificar());
        cambio.Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = segundo.Contrato_id };
        Assert.True(cambio.ListKey());
        Assert.Equal("Vencido", cambio.Cols.Estado_Contrato);
        // A contract with no lines loads with an empty Detalle.
        Assert.Empty(cambio.Cols.Detalle);

        Assert.True(cambio.Eliminar());
        cambio.Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = segundo.Contrato_id };
        Assert.False(cambio.ListKey());
        var suyo = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = otra.Empresa, Contrato_id = ajeno.Contrato_id } };
        Assert.True(suyo.ListKey(), suyo.MsgError);
        Assert.Equal("Vigente", suyo.Cols.Estado_Contrato);
    }

    [Fact]
    public void Contrato_SavedAtOnce_EachReadsBackItsOwnId()
    {
        var d = new Datos(_h);
        var inicio = new Barrier(2);
        var guardados = Enumerable.Range(0, 2).Select(u => Task.Run(() =>
        {
            inicio.SignalAndWait();
            // Fifteen saves per task into the same company, with both tasks released together by
            // the barrier.
            return Enumerable.Range(0, 15).Select(i => d.Guardar("S-" + d.Empresa + "-" + u + "-" + i)).ToList();
        })).ToArray();
        foreach (var guardado in guardados.SelectMany(t => t.Result))
        {
            var carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = guardado.Contrato_id } };
            Assert.True(carga.ListKey(), carga.MsgError);
            // Every id returned by Guardar must load the contract with that save's number, so an
            // id read after one task's insert never belongs to the other task's.
            Assert.Equal(guardado.Numero_Contrato, carga.Cols.Numero_Contrato);
        }
    }

    [Fact]
    public void ContratoArchivos_Insert_Get_Delete()
    {
        var d = new Datos(_h);
        var contrato = d.Guardar("F-" + d.Empresa);
        var archivos = new TContrato(_h.Conexion());
        // One contract-level file with Activo_id 0, and the same URL under assets 3 and 4.
        foreach (var (activo, url) in new[] { (0, "contrato.pdf"), (3, "foto.jpg"), (4, "foto.jpg") })
            Assert.True(archivos.InsertFile(new TRegContratoArchivos { Empresa = d.Empresa, Contrato_id = contrato.Contrato_id, Activo_id = activo, URL_Imagen = url, Usuario_crea = "ana", Usuario_modifica = "ana" }));
        var filtro = new ParamFilter { Empresa = d.Empresa, NumContrato = contrato.Contrato_id };
        Assert.Equal(3, archivos.GetFiles(filtro).Count());

        // With NumActivo set, only asset 3's row goes. Without it, the remaining foto.jpg row goes
        // too, while contrato.pdf has a different URL and stays.
        Assert.True(archivos.DeleteFile(new ParamFilter { Empresa = d.Empresa, NumContrato = contrato.Contrato_id, NumActivo = 3, URLArchivo = "foto.jpg" }));
        Assert.Equal(new[] { 0, 4 }, archivos.GetFiles(filtro).Select(f => f.Activo_id).OrderBy(a => a));
        Assert.True(archivos.DeleteFile(new ParamFilter { Empresa = d.Empresa, NumContrato = contrato.Contrato_id, URLArchivo = "foto.jpg" }));
        Assert.Equal("contrato.pdf", Assert.Single(archivos.GetFiles(filtro)).URL_Imagen);
        // An unknown contract gives an empty sequence, not null.
        Assert.Empty(archivos.GetFiles(new ParamFilter { Empresa = d.Empresa, NumContrato = -1 }));
    }

    [Fact]
    public void ContratoDetalle_Exists_Insert_Change_RemoveWithoutFiles()
    {
        var d = new Datos(_h);
        var contrato = d.Guardar("D-" + d.Empresa);
        var linea = new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(contrato.Contrato_id, "L-1") };
        // ExisteActivo stays false until Insert writes the line.
        Assert.False(linea.ExisteActivo());
        Assert.True(linea.Insert(), linea.MsgError);
        Assert.True(linea.ExisteActivo());

        var carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = contrato.Contrato_id } };
        Assert.True(carga.ListKey());
        var guardada = Assert.Single(carga.Cols.Detalle);
        Assert.Equal(new DateTime(2024, 1, 10), guardada.fecha_ult_dep);

        guardada.Quien_Modifico = "luis";
        guardada.Marca = "Isuzu";
        guardada.fecha_compra = new DateTime(2024, 6, 1);
        var cambio = new TContratoDetalle(_h.Conexion()) { Cols = guardada };
        Assert.True(cambio.Modificar(), cambio.MsgError);
        carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = contrato.Contrato_id } };
        Assert.True(carga.ListKey());
        // After Modificar, fecha_ult_dep is one month before the new purchase date, with the day
        // kept.
        Assert.Equal(("Isuzu", new DateTime(2024, 5, 1)), (carga.Cols.Detalle[0].Marca, carga.Cols.Detalle[0].fecha_ult_dep));

        var quitar = new TContratoDetalle(_h.Conexion()) { Cols = carga.Cols.Detalle[0] };
        // The line has no file rows, so Remove succeeds even with a development-storage connection
        // and a container that was never created.
        Assert.True(quitar.Remove("UseDevelopmentStorage=true", "sin-uso"), quitar.MsgError);
        Assert.False(quitar.ExisteActivo());
    }
}
