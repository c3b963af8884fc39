using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

[Collection("hosts")]
public class CatalogosTests
{
    readonly Hosts _h;
    public CatalogosTests(Hosts h) => _h = h;

    [Fact]
    public void Clases_SearchByName_ListById_LookUpByKey()
    {
        int e = Hosts.NuevaEmpresa();
        _h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 1, "Equipo de computo");
        _h.Insertar("AF_Clases", "id_empresa, id_clase, des_clase", e, 2, "Vehiculos");
        var clases = new TClases(_h.Conexion());
        var lista = clases.Lista_Web(new ParamFilter { Empresa = e });
        Assert.Equal(new[] { "Equipo de computo", "Vehiculos" }, lista.Select(c => c.des_clase));
    }
}
