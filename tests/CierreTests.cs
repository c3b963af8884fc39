/*
 * Checks month closings through TAFCierre and its consecutive counter. Cerrar saves one closing on
 * a new connection and hands back Guardar's result and MsgError. A closing is keyed by company,
 * year and month. ObtenerUltimaFechaCierre puts the latest closing into Cols.Fecha as the first
 * day of its month, and Listar fills ColsList or returns false with a message when nothing
 * matches.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>Month closings and the module's consecutive number.</summary>
[Collection("hosts")]
public class CierreTests
{
    readonly Hosts _h;
    public CierreTests(Hosts h) => _h = h;

    bool Cerrar(int empresa, int ano, int mes, string usuario, out string error)
    {
        var cierre = new TAFCierre(_h.Conexion());
        cierre.Cols = new TRegAFCierre { Empresa = empresa, Ano = ano, Mes = mes, Usuario = usuario, Usuario_Modifica = usuario };
        bool ok = cierre.Guardar();
        error = cierre.MsgError;
        return ok;
    }

    [Fact]
    public void Cierre_Save_LookUp_Change_List_Delete_Latest()
    {
        int e = Hosts.NuevaEmpresa();
        Assert.True(Cerrar(e, 2024, 1, "ana", out _));
        Assert.True(Cerrar(e, 2023, 12, "ana", out _));

        var cierre = new TAFCierre(_h.Conexion());
        cierre.Cols = new TRegAFCierre { Empresa = e, Ano = 2024, Mes = 1, Usuario = "luis", Usuario_Modifica = "luis" };
        Assert.True(cierre.Modificar());
        cierre.Cols = new TRegAFCierre { Empresa = e, Ano = 2024, Mes = 1 };
        Assert.True(cierre.ListKey());
        Assert.Equal("luis", cierre.Cols.Usuario);
        // Modificar stamps Usuario_Fecha_Actualiza with the current date, which ListKey reads
        // back.
        Assert.Equal(DateTime.Today, cierre.Cols.Usuario_Fecha_Actualiza.Date);

        var ultimo = new TAFCierre(_h.Conexion());
        ultimo.Cols = new TRegAFCierre { Empresa = e };
        Assert.True(ultimo.ObtenerUltimaFechaCierre());
        // The latest closing is chosen by year and month, not by save order: December of the
        // earlier year was saved after January, yet January wins.
        Assert.Equal(new DateTime(2024, 1, 1), ultimo.Cols.Fecha);

        var lista = new TAFCierre(_h.Conexion());
        Assert.True(lista.Listar(new ParamFilter { Empresa = e }));
        Assert.Equal(2, lista.ColsList.Count);

        cierre.Cols = new TRegAFCierre { Empresa = e, Ano = 2024, Mes = 1 };
        Assert.True(cierre.Eliminar());
        Assert.False(cierre.ListKey());
        ultimo.Cols = new TRegAFCierre { Empresa = e };
        Assert.True(ultimo.ObtenerUltimaFechaCierre());
        // Once the latest closing is deleted, the month before it becomes the latest.
        Assert.Equal(new DateTime(2023, 12, 1), ultimo.Cols.Fecha);
    }

    [Fact]
    public void Cierre_SameMonthTwice_IsRefused()
    {
        int e = Hosts.NuevaEmpresa();
        Assert.True(Cerrar(e, 2024, 5, "ana", out _));
        // A second closing for the same company, year and month is refused with a message.
        Assert.False(Cerrar(e, 2024, 5, "ana", out string error));
        Assert.NotEqual("", error);
    }

    [Fact]
    public void Cierre_ListFilters_AndEmptyResults()
    {
        int e = Hosts.NuevaEmpresa();
        Cerrar(e, 2023, 11, "ana", out _);
        Cerrar(e, 2023, 12, "luis", out _);
        Cerrar(e, 2024, 12, "ana", out _);
        int Contar(ParamFilter f)
        {
            var c = new TAFCierre(_h.Conexion());
            return c.Listar(f) ? c.ColsList.Count : 0;
        }
        // The filters combine: year, month and user each match two of the three closings alone,
        // and all three together narrow the result to one.
        Assert.Equal(2, Contar(new ParamFilter { Empresa = e, Anno = 2023 }));
        Assert.Equal(2, Contar(new ParamFilter { Empresa = e, Mes = 12 }));
        Assert.Equal(2, Contar(new ParamFilter { Empresa = e, Usuario = "ana" }));
        Assert.Equal(1, Contar(new ParamFilter { Empresa = e, Anno = 2023, Mes = 12, Usuario = "luis" }));

        var vacio = new TAFCierre(_h.Conexion());
        Assert.False(vacio.Listar(new ParamFilter { Empresa = e, Anno = 1999 }));
        // No match gives false and this fixed message, not an empty list.
        Assert.Equal("No hay datos por mostrar", vacio.MsgError);
        vacio.Cols = new TRegAFCierre { Empresa = Hosts.NuevaEmpresa() };
        Assert.False(vacio.ObtenerUltimaFechaCierre());
    }

    [Fact]
    public void Cierre_ServerUnreachable_ReportsInMsgError()
    {
        // Port 1 on the local host with a two-second timeout, so the connection attempt fails
        // quickly.
        var caido = new Acceso_Generico("Server=127.0.0.1,1;Database=x;User Id=sa;Password=x;Connect Timeout=2");
        var cierre = new TAFCierre(caido) { Cols = new TRegAFCierre { Empresa = 1, Ano = 2024, Mes = 1 } };
        Assert.False(cierre.Guardar());
        Assert.NotEqual("", cierre.MsgError);
        // Next_Identity reports the failed connection as -1 instead of throwing.
        Assert.Equal(-1, new TAFCierre(caido).Next_Identity());
    }

    [Fact]
    public void NextIdentity_CountsUpFromTheStoredProcedure()
    {
        var consecutivo = new TAFCierre(_h.Conexion());
        // The counter lives in the database, not in the instance: a second manager gets 2 and the
        // first one then gets 3. The test expects the counter to start at 1.
        Assert.Equal(1, consecutivo.Next_Identity());
        Assert.Equal(2, new TAFCierre(_h.Conexion()).Next_Identity());
        Assert.Equal(3, consecutivo.Next_Identity());
    }
}
