/*
 * Exercises AzureStorageBLOB against Blob Storage reached through the hosts' connection string,
 * and TContratoDetalle.Remove, which clears a line's linked blobs before it deletes the line. Each
 * test first creates a container of its own, because the class works only inside a container that
 * already exists. In the failing cases shown nothing throws: UploadBlob returns false, GetBlob
 * returns a one-byte zero array, and the reason goes into MessageError.
 */
using System.Text;
using Azure.Storage.Blobs;
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

namespace ActivosFijos.Tests;

/// <summary>Files in Blob Storage, on Azurite, and TContratoDetalle.Remove, which deletes a line's files first.</summary>
[Collection("hosts")]
public class BlobTests
{
    readonly Hosts _h;
    public BlobTests(Hosts h) => _h = h;

    /// <summary>A container of the test's own, provisioned beside the data as an operator would.</summary>
    string Contenedor()
    {
        // A GUID in "N" format is 32 lowercase hex digits, so the name is 33 lowercase letters and
        // digits, which fits container naming rules, and it is new on each call so no two tests
        // share blobs.
        string name = "c" + Guid.NewGuid().ToString("N");
        new BlobContainerClient(_h.BlobConnectionString, name).Create();
        return name;
    }

    [Fact]
    public void Blob_Upload_Read_Delete()
    {
        var blob = new AzureStorageBLOB(_h.BlobConnectionString, Contenedor());
        byte[] contenido = Encoding.UTF8.GetBytes("contrato firmado");
        Assert.True(blob.UploadBlob("contratos/1.pdf", new MemoryStream(contenido)), blob.MessageError);
        Assert.Equal(contenido, blob.GetBlob("contratos/1.pdf"));
        Assert.True(blob.DeleteBlob("contratos/1.pdf"));
        Assert.Null(blob.MessageError);
        // A missing blob comes back as a single zero byte, not as null or an empty array, so a
        // caller can tell it from a real one-byte file only through MessageError, which names the
        // blob.
        Assert.Equal(new byte[1], blob.GetBlob("contratos/1.pdf"));
        Assert.Contains("contratos/1.pdf", blob.MessageError);
    }

    [Fact]
    public void Blob_RepeatedName_And_MissingSettings()
    {
        var blob = new AzureStorageBLOB(_h.BlobConnectionString, Contenedor());
        Assert.True(blob.UploadBlob("a.txt", new MemoryStream(new byte[] { 1, 2 })));
        // An upload over an existing name is refused instead of overwriting, and the first content
        // survives, as the read below shows.
        Assert.False(blob.UploadBlob("a.txt", new MemoryStream(new byte[] { 3 })));
        Assert.Contains("already exists", blob.MessageError);
        Assert.Equal(new byte[] { 1, 2 }, blob.GetBlob("a.txt"));

        // An empty container name and an empty connection string get the same fixed message and
        // the same one-byte result.
        var sinContenedor = new AzureStorageBLOB(_h.BlobConnectionString, "");
        Assert.Equal(new byte[1], sinContenedor.GetBlob("a.txt"));
        Assert.Equal("Los parámetros para consumir Azure están incompletos.", sinContenedor.MessageError);
        var sinConexion = new AzureStorageBLOB("", "x");
        Assert.Equal(new byte[1], sinConexion.GetBlob("a.txt"));
        Assert.Equal("Los parámetros para consumir Azure están incompletos.", sinConexion.MessageError);
    }

    [Fact]
    public void ContratoDetalle_Remove_DeletesTheLinesFilesThenTheLine()
    {
        var d = new Datos(_h);
        string contenedor = Contenedor();
        var contrato = d.Guardar("B-" + d.Empresa);
        var linea = new TContratoDetalle(_h.Conexion()) { Cols = d.Linea(contrato.Contrato_id, "FOTO") };
        Assert.True(linea.Insert());
        var carga = new TContrato(_h.Conexion()) { Cols = new TREG_Contratos { Empresa = d.Empresa, Contrato_id = contrato.Contrato_id } };
        Assert.True(carga.ListKey());
        // The line is read back through ListKey so that its Num_Activo is the stored one, which
        // the file rows below are keyed on.
        var guardada = carga.Cols.Detalle[0];

        var blob = new AzureStorageBLOB(_h.BlobConnectionString, contenedor);
        foreach (string nombre in new[] { "frente.jpg", "placa.jpg", "contrato.pdf" })
            Assert.True(blob.UploadBlob(nombre, new MemoryStream(Encoding.UTF8.GetBytes(nombre))));
        var archivos = new TContrato(_h.Conexion());
        // Two files hang on the line's asset; the third uses Activo_id 0, a file of the contract
        // itself, which Remove has to leave in place.
        foreach (var (activo, nombre) in new[] { (guardada.Num_Activo, "frente.jpg"), (guardada.Num_Activo, "placa.jpg"), (0, "contrato.pdf") })
            Assert.True(archivos.InsertFile(new TRegContratoArchivos { Empresa = d.Empresa, Contrato_id = contrato.Contrato_id, Activo_id = activo, URL_Imagen = nombre }));

        var quitar = new TContratoDetalle(_h.Conexion()) { Cols = guardada };
        // Remove deletes the blobs whose file rows match the line's asset and then the line
        // itself; the contract-level blob keeps its content and ExisteActivo turns false.
        Assert.True(quitar.Remove(_h.BlobConnectionString, contenedor), quitar.MsgError);
        Assert.Equal(new byte[1], blob.GetBlob("frente.jpg"));
        Assert.Equal(new byte[1], blob.GetBlob("placa.jpg"));
        Assert.Equal(Encoding.UTF8.GetBytes("contrato.pdf"), blob.GetBlob("contrato.pdf"));
        Assert.False(quitar.ExisteActivo());
    }
}
