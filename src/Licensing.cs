using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuavaVex
{
    /// <summary>
    /// The reply of the licensing server. Success tells whether the request was granted; Message
    /// carries the server's text either way, and Errors the fields it rejected.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
        public List<ErrorMessageDto> Errors { get; set; }
    }

    public class ErrorMessageDto
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>Asks for one licence of the group for one mailbox, named by ReferenceKey.</summary>
    public class LicenseConsumptionRequest
    {
        public string ApplicationId { get; set; }
        public string ProductCode { get; set; }
        public string GroupKey { get; set; }
        public string PrimaryMachineHash { get; set; }
        public List<string> MachineHashes { get; set; }
        public string ReferenceKey { get; set; }
        public TimeSpan Timeout { get; set; }
        public bool InstantConsume { get; set; }
    }

    /// <summary>The program reads nothing of a consumption beyond ApiResponse.Success.</summary>
    public class LicenseConsumptionResponse
    {
    }

    /// <summary>Free licences of one group, as the availability request lists them.</summary>
    public class GroupedAvailableLicenseDto
    {
        public string UsageType { get; set; }
        public string ProductCode { get; set; }
        public int AvailableCount { get; set; }
        public string GroupKey { get; set; }
    }

    public enum JobStatus { Pending, InProgress, Failed, Completed }

    public enum MailboxStatus { Pending, InProgress, Failed, Completed }

    /// <summary>A job report: the job and, for apiUpsertFolder, one mailbox with at most one folder.</summary>
    public class MigratorReportUpsertDto
    {
        public MigratorJobDto Job { get; set; }
        public List<MailboxMigrationDto> Mailboxes { get; set; } = new List<MailboxMigrationDto>();
    }

    public class MigratorJobDto
    {
        public Guid JobUuid { get; set; }
        public string JobName { get; set; }
        public JobStatus Status { get; set; }
        public DateTime StartDate { get; set; }
        public string SourceServerType { get; set; }
        public string TargetServerType { get; set; }
        public MachineDto Machine { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class MachineDto
    {
        public string machineName { get; set; }
    }

    public class MailboxMigrationDto
    {
        public Guid MailboxUuid { get; set; }
        public Guid JobUuid { get; set; }
        public string SourceMailbox { get; set; }
        public string TargetMailbox { get; set; }
        public string SourceType { get; set; }
        public string TargetType { get; set; }
        public int TotalItems { get; set; }
        public int MigratedItems { get; set; }
        public int FilteredItems { get; set; }
        public int FailedItems { get; set; }
        public string FailedError { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public MailboxStatus Status { get; set; }
        public List<FolderMigrationDto> Folders { get; set; }
    }

    public class FolderMigrationDto
    {
        public Guid FolderUuid { get; set; }
        public Guid MailboxUuid { get; set; }
        public string FolderPath { get; set; }
        public int TotalItems { get; set; }
        public int MigratedItemsCount { get; set; }
        public int FilteredItemsCount { get; set; }
        public int FailedItemsCount { get; set; }
        public string FailedError { get; set; }
        public MailboxStatus Status { get; set; }
    }

    public enum EncryptionMethods { AES256 }

    /// <summary>
    /// The envelope of a request when GlobalApp.useEncryption is on: the AES-GCM encrypted JSON, and
    /// an HMAC-SHA256 signature over EncryptedPayload + UniqueId + ValidUntil.
    /// </summary>
    public class SecureRequest
    {
        public string EncryptedPayload { get; set; }
        public EncryptionMethods EncryptionMethod { get; set; }
        public string UniqueId { get; set; }
        public DateTime ValidUntil { get; set; }
        public string Signature { get; set; }
    }

    /// <summary>The envelope of a reply when GlobalApp.useEncryption is on, signed like SecureRequest.</summary>
    public class SecureResponse
    {
        public string EncryptedPayload { get; set; }
        public string UniqueId { get; set; }
        public DateTime ValidUntil { get; set; }
        public string Signature { get; set; }
    }

    /// <summary>
    /// AES-256-GCM over UTF-8 text (BouncyCastle; .NET Framework has no AesGcm). The key is the
    /// SHA-256 of the key text. The result is Base64 of a fresh 12-byte nonce followed by the
    /// ciphertext and its 16-byte tag.
    /// </summary>
    public static class AesGcmEncryption
    {
        private const int NonceSize = 12, TagBits = 128;
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        public static string Encrypt(string plainText, string key)
        {
            byte[] nonce = new byte[NonceSize];
            random.GetBytes(nonce);
            byte[] input = Encoding.UTF8.GetBytes(plainText);
            GcmBlockCipher cipher = CreateCipher(true, key, nonce);
            byte[] output = new byte[NonceSize + cipher.GetOutputSize(input.Length)];
            Buffer.BlockCopy(nonce, 0, output, 0, NonceSize);
            int length = cipher.ProcessBytes(input, 0, input.Length, output, NonceSize);
            cipher.DoFinal(output, NonceSize + length);
            return Convert.ToBase64String(output);
        }

        /// <summary>Throws when the text was altered or encrypted with another key.</summary>
        public static string Decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            GcmBlockCipher cipher = CreateCipher(false, key, data.Take(NonceSize).ToArray());
            byte[] output = new byte[cipher.GetOutputSize(data.Length - NonceSize)];
            int length = cipher.ProcessBytes(data, NonceSize, data.Length - NonceSize, output, 0);
            length += cipher.DoFinal(output, length);
            return Encoding.UTF8.GetString(output, 0, length);
        }

        private static GcmBlockCipher CreateCipher(bool encrypt, string key, byte[] nonce)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException("EncryptionKey is not set in App.config.");
            }
            byte[] keyBytes;
            using (SHA256 sha = SHA256.Create())
            {
                keyBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            var cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(encrypt, new AeadParameters(new KeyParameter(keyBytes), TagBits, nonce));
            return cipher;
        }
    }

    public partial class Form1
    {
        /// <summary>
        /// Key and IV of the AES-128-CBC helpers AesEncrypt/AesDecrypt (Form1.TasksAndLicensing): the first 16
        /// bytes of the SHA-256 of GlobalApp.encryptionKey.
        /// </summary>
        private static byte[] keyAndIvBytes
        {
            get
            {
                using (SHA256 sha = SHA256.Create())
                {
                    return sha.ComputeHash(Encoding.UTF8.GetBytes(GlobalApp.encryptionKey ?? "")).Take(16).ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Sends JSON to the licensing server at GlobalApp.baseURL, with the session's bearer token,
    /// and reads the reply as an ApiResponse. With GlobalApp.useEncryption on, the body goes in a
    /// signed SecureRequest and the reply must be a signed SecureResponse, as in Form1's own calls.
    /// </summary>
    public class ApiHelper
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Never throws: a refused, unreachable or unreadable server comes back with Success=false
        /// and the reason in Message. A reply with an HTTP error status is never a success.
        /// </summary>
        public async Task<ApiResponse<T>> PostAsync<T>(string endpoint, object body)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(GlobalApp.baseURL), endpoint));
                if (!string.IsNullOrWhiteSpace(GlobalApp._authToken))
                {
                    request.Headers.Add("Authorization", "Bearer " + GlobalApp._authToken);
                }
                string json = JsonConvert.SerializeObject(body);
                if (GlobalApp.useEncryption)
                {
                    json = JsonConvert.SerializeObject(Seal(json));
                }
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (GlobalApp.useEncryption)
                    {
                        text = Open(JsonConvert.DeserializeObject<SecureResponse>(text));
                    }
                    var result = JsonConvert.DeserializeObject<ApiResponse<T>>(text) ?? new ApiResponse<T>();
                    if (!response.IsSuccessStatusCode)
                    {
                        result.Success = false;
                    }
                    if (!result.Success && string.IsNullOrEmpty(result.Message))
                    {
                        result.Message = $"The licensing server answered HTTP {(int)response.StatusCode} ({response.ReasonPhrase}).";
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                return new ApiResponse<T> { Success = false, Message = ex.GetBaseException().Message };
            }
        }

        private static SecureRequest Seal(string json)
        {
            var secure = new SecureRequest
            {
                EncryptedPayload = AesGcmEncryption.Encrypt(json, GlobalApp.encryptionKey),
                EncryptionMethod = EncryptionMethods.AES256,
                UniqueId = Guid.NewGuid().ToString(),
                ValidUntil = DateTime.UtcNow.AddMinutes(5)
            };
            secure.Signature = Form1.GenerateSignature(secure, GlobalApp.encryptionKey);
            return secure;
        }

        private static string Open(SecureResponse secure)
        {
            if (secure == null || !Form1.VerifySignature(secure, GlobalApp.encryptionKey))
            {
                throw new SecurityException("Invalid signature in response");
            }
            if (DateTime.UtcNow > secure.ValidUntil)
            {
                throw new SecurityException("Response has expired");
            }
            return AesGcmEncryption.Decrypt(secure.EncryptedPayload, GlobalApp.encryptionKey);
        }
    }

    /// <summary>Sign-in and job reports against the licensing server.</summary>
    public class LicenseManager
    {
        private readonly ApiHelper api;

        public LicenseManager(ApiHelper apiHelper)
        {
            api = apiHelper;
        }

        /// <summary>
        /// Signs in. The reply's Data is the bearer token; only a granted sign-in that carries one
        /// sets GlobalApp._authToken, which the Login/Logout caption and Start read.
        /// </summary>
        public async Task<ApiResponse<string>> LoginAsync(string user, string password)
        {
            var response = await api.PostAsync<string>("/api/auth/login", new { UserName = user, Password = password }).ConfigureAwait(false);
            if (response.Success && string.IsNullOrWhiteSpace(response.Data))
            {
                response.Success = false;
                response.Message = "The licensing server sent no sign-in token.";
            }
            if (response.Success)
            {
                GlobalApp._authToken = response.Data;
            }
            return response;
        }

        /// <summary>Reports a job, its mailbox and folder to the same endpoint apiUpsertJob uses.</summary>
        public Task<ApiResponse<MigratorReportUpsertDto>> UpsertMigrationReportAsync(MigratorReportUpsertDto report)
        {
            return api.PostAsync<MigratorReportUpsertDto>("/api/migrator/upsert", report);
        }
    }
}
