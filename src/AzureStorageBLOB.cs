/*
 * Stores, removes and reads files as blobs in the one Azure Storage container named at
 * construction. Each method builds its own BlobContainerClient from the public ConnectionString
 * and Container fields, so changing them affects later calls. No exception escapes: a failure puts
 * its message in MessageError and returns false, or a one-byte array from GetBlob. MessageError is
 * never cleared, so read it only after a failed call.
 */
using Azure;
using Azure.Storage;
using Azure.Storage.Blobs;
using System;
using System.IO;

namespace WELVAVEX.ActivosFijos
{
    public class AzureStorageBLOB
    {
        public string ConnectionString;
        public string Container;
        public string MessageError { get; set; }
        public AzureStorageBLOB(string pConnectionString, string pContainer)
        {
            ConnectionString = pConnectionString;
            Container = pContainer;
        }
        /// <summary>
        /// Throwing only routes an empty field into the catch, which copies the text to
        /// MessageError; a null field is not equal to "" and passes this check.
        /// </summary>
        private bool CheckParam()
        {
            try
            {
                if (ConnectionString == "" | Container == "")
                {
                    throw new Exception("Los parámetros para consumir Azure están incompletos.");
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageError = ex.Message;
                return false;
            }
        }
        public bool UploadBlob(string pFileName, Stream pStream)
        {
            try
            {
                BlobContainerClient blobContainerClient = new BlobContainerClient(ConnectionString, Container);
                // The container client's UploadBlob does not overwrite, so an existing name makes
                // it throw and the method return false.
                blobContainerClient.UploadBlob(pFileName, pStream);

                // The caller's stream is disposed here after a successful upload and must not be
                // reused; if the upload throws, this line is skipped and the stream stays open.
                pStream.Dispose();

                BlobClient blobClient = blobContainerClient.GetBlobClient(pFileName);
                if (blobClient.Exists())
                    return true;

                throw new Exception("No se pudo ingresar correctamente el archivo");
            }
            catch (Exception ex)
            {
                MessageError = ex.Message;
                return false;
            }
        }
        public bool DeleteBlob(string pFileName)
        {
            try
            {
                BlobContainerClient blobContainerClient = new BlobContainerClient(ConnectionString, Container);
                // Returns true whether or not the blob existed.
                blobContainerClient.DeleteBlobIfExists(pFileName);

                return true;
            }
            catch (Exception ex)
            {
                MessageError = ex.Message;
                return false;
            }
        }
        public byte[] GetBlob(string pFileName)
        {
            byte[] bContent;
            try
            {
                if (CheckParam())
                {
                    BlobContainerClient blobContainerClient = new BlobContainerClient(ConnectionString, Container);
                    BlobClient blobClient = blobContainerClient.GetBlobClient(pFileName);
                    if (blobClient.Exists())
                    {
                        // The whole blob is read into memory.
                        bContent = blobClient.DownloadContent().Value.Content.ToArray();
                    }
                    else
                    {
                        // A missing blob is a failure like the others: the one-byte array, with
                        // the reason in MessageError.
                        MessageError = "No existe el archivo " + pFileName;
                        bContent = new byte[1];
                    }
                }
                else
                {
                    // CheckParam has already set MessageError.
                    bContent = new byte[1];
                }
            }
            catch (Exception ex)
            {
                MessageError = ex.Message;
                bContent = new byte[1];
            }
            return bContent;
        }
    }
}
