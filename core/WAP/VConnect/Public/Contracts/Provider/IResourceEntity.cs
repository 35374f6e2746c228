using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// A resource as reported by a connection, with identity, state and extra properties.
    /// </summary>
    public interface IResourceEntity
    {   
        /// <summary>
        /// Unique Id(Urn) of the entity across connections
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Name of the entity unqiue with the connection
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Display name of the entity
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Subscription or account name depending on the connection technology
        /// </summary>
        string Subscription { get; set; }

        /// <summary>
        /// Status of current configuration operation like Create, suspend etc
        /// </summary>
        ResourceConfigOperationStatus LastConfigOperation { get; set; }

        /// <summary>
        /// The logical state of the entity: Created, Error or Deleted 
        /// </summary>
        ResourceConfigState ConfigState { get; set; }

        /// <summary>
        /// The power state of the entity: Running/Suspended/stopped etc
        /// </summary>
        ResourceRuntimeState RuntimeState { get; set; }

        /// <summary>
        /// Any additional properties supported to indentify the entity
        /// </summary>
        IDictionary<string, string> Properties { get; set; }
    }
}
