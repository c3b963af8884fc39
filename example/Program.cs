// The library in use, as a web front end calls it: a month closing, a lease contract with an asset
// line, and a file in Blob Storage linked to the contract.
// dotnet run --project example -- "<SQL Server connection string>" "<Blob Storage connection string>"
using System.Data.SqlClient;
using System.Text;
using Azure.Storage.Blobs;
using WELVAVEX.AccesoTablas;
using WELVAVEX.ActivosFijos;

string sql = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ACTIVOS_SQL");
string blobs = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("ACTIVOS_BLOB");
const int empresa = 1;
var conexion = new Acceso_Generico(sql);

// The employee and the lessor that the contract names; the library has no call that adds them.
using (var cn = new SqlConnection(sql))
{
    cn.Open();
    var seed = new SqlCommand("INSERT INTO pl_empleados (Empresa, Empleado, Nombre, Apellido1, Apellido2, Estado) VALUES (@e, 5, 'Ana', 'Ruiz', 'Soto', 'A'); "
        + "INSERT INTO cxp_proveedores (ID, Empresa, Nombre, Cedula) VALUES (9, @e, 'Arrendadora Central', '3-101-9')", cn);
    seed.Parameters.AddWithValue("@e", empresa);
    seed.ExecuteNonQuery();
}

foreach (var (ano, mes) in new[] { (2023, 12), (2024, 1) })
{
    var cierre = new TAFCierre(conexion) { Cols = new TRegAFCierre { Empresa = empresa, Ano = ano, Mes = mes, Usuario = "ana", Usuario_Modifica = "ana" } };
    Console.WriteLine($"Month {ano}/{mes} closed: {cierre.Guardar()} {cierre.MsgError}");
}
var ultimo = new TAFCierre(conexion) { Cols = new TRegAFCierre { Empresa = empresa } };
ultimo.ObtenerUltimaFechaCierre();
Console.WriteLine($"Latest closed month: {ultimo.Cols.Fecha:yyyy-MM}");

var contrato = new TContrato(conexion)
{
    Cols = new TREG_Contratos
    {
        Empresa = empresa, Numero_Contrato = "ARR-2024-01", Tipo = "Financiero", Estado_Contrato = "Vigente",
        Fecha_contrato = new DateTime(2024, 1, 15), Fecha_vencimiento = new DateTime(2027, 1, 15), Monto_Contrato = 150000m,
        Valor_residual = 1000m, Descripcion = "Flotilla de reparto", Usuario_crea = "ana", Responsable_empleado = 5, Arrendante_ID = 9, Moneda = 1
    }
};
Console.WriteLine($"Contract saved: {contrato.Guardar()} as Contrato_id {contrato.Cols.Contrato_id}");
var linea = new TContratoDetalle(conexion)
{
    Cols = new TREG_Contratos_Detalle
    {
        id_empresa = empresa, Contrato_id = contrato.Cols.Contrato_id, Num_Anterior = "P-001", Descripcion = "Pickup Hilux",
        fecha_compra = new DateTime(2024, 2, 1), valor_compra = 30000, valor_actual = 30000, estado = "A",
        id_proveedor = 9, id_responsable = 5, Quien_Creo = "ana", Contrato_tipo = "Financiero"
    }
};
Console.WriteLine($"Asset line added: {linea.Insert()} {linea.MsgError}");

var carga = new TContrato(conexion) { Cols = new TREG_Contratos { Empresa = empresa, Contrato_id = contrato.Cols.Contrato_id } };
carga.ListKey();
Console.WriteLine($"Contract {carga.Cols.Numero_Contrato}: lessor {carga.Cols.Arrendante_Nombre}, responsible {carga.Cols.Responsable_Nombre}, amount {carga.Cols.Monto_Contrato}");
foreach (var d in carga.Cols.Detalle)
    Console.WriteLine($"  line {d.Num_Activo} {d.Num_Anterior} {d.Descripcion} bought {d.fecha_compra:yyyy-MM-dd} for {d.valor_compra}");

// The container is provisioned beside the data, as an operator would.
new BlobContainerClient(blobs, "contratos").CreateIfNotExists();
var blob = new AzureStorageBLOB(blobs, "contratos");
string archivo = $"{empresa}/{contrato.Cols.Contrato_id}/contrato.pdf";
Console.WriteLine($"File uploaded: {blob.UploadBlob(archivo, new MemoryStream(Encoding.UTF8.GetBytes("signed lease contract")))} {blob.MessageError}");
contrato.InsertFile(new TRegContratoArchivos { Empresa = empresa, Contrato_id = contrato.Cols.Contrato_id, URL_Imagen = archivo, Usuario_crea = "ana" });
foreach (var f in contrato.GetFiles(new ParamFilter { Empresa = empresa, NumContrato = contrato.Cols.Contrato_id }))
    Console.WriteLine($"  file {f.URL_Imagen}: \"{Encoding.UTF8.GetString(blob.GetBlob(f.URL_Imagen))}\"");
