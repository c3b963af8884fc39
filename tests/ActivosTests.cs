/*
 * Runs the fixed-asset class TActivosFijo through one round trip against the database behind
 * Hosts. It seeds the catalogue rows a new company needs, saves two assets, reads one back by
 * number with its joined descriptions, finds the other by its former number, filters a list by
 * description, then changes and deletes the first. Hosts comes from the xUnit collection named
 * hosts, so every test in that collection shares it and none of them runs in parallel with
 * another.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>The fixed-asset register.</summary>
[Collection("hosts")]
public class ActivosTests
{
    readonly Hosts _h;
    public ActivosTests(Hosts h) => _h = h;

    /// <summary>
    /// Interlocked.Increment in Activo gives each asset it builds a distinct number above 500000
    /// within the test process.
    /// </summary>
    static int _numero = 500000;

    TREG_ActivosFijos Activo(int empresa, string anterior, string descripcion) => new TREG_ActivosFijos
    {
        Num_Activo = Interlocked.Increment(ref _numero), Num_Anterior = anterior, id_empresa = empresa, id_clase = 1, id_tipo = 1, id_sub_tipo = 2,
        Descripcion = descripcion, id_departamento = empresa * 10 + 1, Deprecia = true, Tipo_Deprecia = 1, Tiempo_Deprecia = 60,
        Tiempo_Restante = 60, Valor_Rescate = 100.5, Marca = "Toyota", Modelo = "Hilux", Serie = "S-1", tipo_pago = 2, moneda = 1, valor_compra = 25000,
        valor_actual = 25000, estado = "A", observacion = "nuevo", proveedor = "7", responsable = "Ana Ruiz Soto", Quien_Creo = "ana",
        Usuario_Modifica = "ana", Contrato_id = 0
    };

    /// <summary>
    /// The department Id e * 10 + 1 is the same id_departamento that Activo sets, so for company 3
    /// both are 31 and the lookup by key joins to Flotilla.
    /// </summary>
    void Catalogos(int e)
    {
        _h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 1, "Vehiculos");
        _h.Insertar("AF_Tipos", "Id_Empresa, Id_Tipo, Id_Clase, Des_Tipo", e, 1, 1, "Pickup");
        _h.Insertar("AF_Sub_Tipos", "id_empresa, id_sub_tipo, id_tipo, des_subtipo", e, 2, 1, "Doble cabina");
        _h.Insertar("PL_Departamentos", "Id, Empresa, Area, Descripcion", e * 10 + 1, e, 1, "Flotilla");
    }

    [Fact]
    public void Activo_Save_LookUp_ByFormerNumber_List_Change_Delete()
    {
        int e = Hosts.NuevaEmpresa();
        Catalogos(e);
        var activos = new TActivosFijo(_h.Conexion());
        activos.Cols = Activo(e, "ANT-" + e, "Pickup de carga " + e);
        int numero = activos.Cols.Num_Activo;
        Assert.True(activos.Guardar(), activos.MsgError);
        activos.Cols = Activo(e, "ANT2-" + e, "Sedan " + e);
        Assert.True(activos.Guardar(), activos.MsgError);

        var clave = new TActivosFijo(_h.Conexion());
        clave.Cols = new TREG_ActivosFijos { Num_Activo = numero };
        Assert.True(clave.ListKey(), clave.MsgError);
        Assert.Equal(("Vehiculos", "Pickup", "Doble cabina", "Flotilla"), (clave.Cols.ClaseDescripcion, clave.Cols.TipoDescripcion, clave.Cols.SubTipoDescripcion, clave.Cols.DepDescripcion));
        // Activo leaves fecha_compra unset, so this requires the save path to have stored today's
        // date.
        Assert.Equal(DateTime.Today, clave.Cols.fecha_compra.Value.Date);
        Assert.Equal((100.5, 2), (clave.Cols.Valor_Rescate, clave.Cols.tipo_pago));

        var anterior = new TActivosFijo(_h.Conexion());
        anterior.Cols = new TREG_ActivosFijos { Num_Anterior = "ANT2-" + e };
        Assert.True(anterior.ListKey_String(), anterior.MsgError);
        Assert.Equal("Sedan " + e, anterior.Cols.Descripcion);

        var lista = new TActivosFijo(_h.Conexion());
        Assert.True(lista.Listar(new ParamFilter { Descripcion = "Pickup de carga " + e }), lista.MsgError);
        Assert.Equal("Vehiculos", Assert.Single(lista.ColsList).ClaseDescripcion);
        // The test requires Listar to report false when no asset has the number -1.
        Assert.False(new TActivosFijo(_h.Conexion()).Listar(new ParamFilter { Numero = "-1" }));

        clave.Cols.Marca = "Nissan";
        Assert.True(clave.Modificar(), clave.MsgError);
        // Replacing Cols with a key-only record makes ListKey reread the row, so the next
        // assertion checks what Modificar stored. The unchanged id_sub_tipo 2 shows that the other
        // columns survived the change.
        clave.Cols = new TREG_ActivosFijos { Num_Activo = numero };
        Assert.True(clave.ListKey());
        Assert.Equal(("Nissan", 2), (clave.Cols.Marca, clave.Cols.id_sub_tipo));

        Assert.True(clave.Eliminar());
        Assert.False(clave.ListKey());
    }
}
