using System.Net;
using System.Net.Http.Formatting;
using Microsoft.Azure.ResourceProvider.Common.Validators;
using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
using Microsoft.Azure.ResourceProvider.Routing.Entities;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    /// <summary>
    /// Represents proxy storage operation status.
    /// </summary>
    public class MyProxyOperationStatus
    {
        /// <summary>
        /// Gets proxy api http status code.
        /// </summary>
        /// <value>
        /// The proxy api http status code.
        /// </value>
        public HttpStatusCode? StatusCode { get; private set; }

        /// <summary>
        /// Gets proxy api operation HTTP content.
        /// </summary>
        /// <value>
        /// The proxy api operation HTTP content.
        /// </value>
        public object Content { get; private set; }

        /// <summary>
        /// Gets media type formatter for content.
        /// </summary>
        /// <value>
        /// The media type formatter for content.
        /// </value>
        public MediaTypeFormatter MediaTypeFormatter { get; private set; }

        /// <summary>
        /// Gets resource entity as it was stored next to proxy api to storage.
        /// </summary>
        /// <value>
        /// The resource entity as it was stored next to proxy api to storage.
        /// </value>
        public ResourceDefinition<GroupWideResourceIdentifier> ResourceEntity { get; private set; }

        /// <summary>
        /// Gets the operation result entity.
        /// </summary>
        /// <value>
        /// The operation result entity.
        /// </value>
        public IOperationResultEntity OperationResultEntity { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyProxyOperationStatus"/> class.
        /// </summary>
        /// <param name="successStatusCode">The HTTP success status code (it HTTP success code means successful operation).</param>
        /// <param name="content">The proxy api operation content.</param>
        /// <param name="mediaTypeFormatter">The media type formatter to use for content serialization.</param>
        /// <param name="resourceEntity">The resource entity as it was stored next to proxy api to storage.</param>
        /// <param name="operationResultEntity">The operation result entity.</param>
        /// <remarks>Use this constructor for synchronous operations.</remarks>
        private MyProxyOperationStatus(HttpStatusCode? successStatusCode, object content, MediaTypeFormatter mediaTypeFormatter, ResourceDefinition<GroupWideResourceIdentifier> resourceEntity, IOperationResultEntity operationResultEntity)
        {
            if (operationResultEntity != null)
            {
                this.ResourceEntity = resourceEntity;
                this.OperationResultEntity = operationResultEntity;
                return;
            }

            // This line is reached only when no operation result entity is given. Both factories
            // that take this path pass a non-nullable status code.
            ArgumentValidator.ValidateNotNull(nameof(successStatusCode), successStatusCode);

            // StatusCode is set for synchronous completions and for the status-code overload of
            // CompleteAsynchronously. Content and MediaTypeFormatter are set only by
            // CompleteSynchronously.
            this.StatusCode = successStatusCode;
            this.Content = content;
            this.MediaTypeFormatter = mediaTypeFormatter;
            this.ResourceEntity = resourceEntity;
        }

        /// <summary>
        /// Creates the proxy operation status that says that provider-proxy api operation completed synchronously.
        /// </summary>
        /// <param name="successStatusCode">The HTTP success status code (it HTTP success code means successful operation).</param>
        /// <param name="resourceEntity">The resource entity as it was stored next to proxy api to storage.</param>
        /// <param name="content">The proxy api operation content.</param>
        /// <param name="mediaTypeFormatter">The media type formatter to use for content serialization.</param>
        /// <returns>The proxy operation status that tells that provider-proxy api operation completed synchronously.</returns>
        public static MyProxyOperationStatus CompleteSynchronously(HttpStatusCode successStatusCode, ResourceDefinition<GroupWideResourceIdentifier> resourceEntity, object content, MediaTypeFormatter mediaTypeFormatter = null)
        {
            // Passing a null operation result entity keeps the constructor from returning early,
            // so every property gets assigned. The formatter may still be null when the caller
            // leaves it at its default.
            return new MyProxyOperationStatus(successStatusCode, content, mediaTypeFormatter, resourceEntity, null);
        }

        /// <summary>
        /// Creates the proxy operation status that says that provider-proxy api operation completed asynchronously.
        /// </summary>
        /// <param name="resourceEntity">The resource entity as it was stored next to proxy api to storage.</param>
        /// <param name="operationResultEntity">The operation result entity.</param>
        /// <returns>The proxy operation status that tells that provider-proxy api operation completed asynchronously.</returns>
        public static MyProxyOperationStatus CompleteAsynchronously(ResourceDefinition<GroupWideResourceIdentifier> resourceEntity, IOperationResultEntity operationResultEntity)
        {
            // A non-null operation result entity makes the constructor assign only ResourceEntity
            // and OperationResultEntity.
            return new MyProxyOperationStatus(null, null, null, resourceEntity, operationResultEntity);
        }

        /// <summary>
        /// Creates the proxy operation status that says that provider-proxy api operation completed asynchronously.
        /// </summary>
        /// <param name="successStatusCode">The HTTP success status code (it HTTP success code means successful operation).</param>
        /// <param name="resourceEntity">The resource entity as it was stored next to proxy api to storage.</param>
        /// <returns>The proxy operation status that tells that provider-proxy api operation completed asynchronously.</returns>
        public static MyProxyOperationStatus CompleteAsynchronously(HttpStatusCode successStatusCode, ResourceDefinition<GroupWideResourceIdentifier> resourceEntity)
        {
            // This overload reports an asynchronous operation by its status code alone. It passes
            // no result entity, so StatusCode and ResourceEntity get set, while Content and
            // MediaTypeFormatter stay null.
            return new MyProxyOperationStatus(successStatusCode, null, null, resourceEntity, null);
        }
    }
}
