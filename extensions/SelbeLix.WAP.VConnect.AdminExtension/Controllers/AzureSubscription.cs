/*
 * Two data contracts describe a subscription connection. AzureSubscription carries a Base64
 * certificate string, and AzureSubscriptionOut copies every other field from it, so the
 * certificate never appears in the outbound shape.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using SelbeLix.WAP.VConnect.Public.Contracts;
namespace SelbeLix.WAP.VConnect.AdminExtension.Controllers
{
  [DataContractAttribute]
  public class AzureSubscription
  {
    /// <summary>
    /// IsRequired = false lets a missing member deserialize to its default; EmitDefaultValue = true
    /// still writes null strings and false.
    /// </summary>
    [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = true)]
    public string FriendlyName { get; set; }
    [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = true)]
    public string SubscriptionId { get; set; }
    [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
    public string CertBase64 { get; set; }
    [DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true)]
    public Boolean IsAllowManagement { get; set; }
    /// <summary>
    /// Default DataMember settings here behave the same as the explicit ones above.
    /// </summary>
    [DataMember(Order = 4)]
    public Int32 ConnectionId { get; set; }
    [DataMember(Order = 5)]
    public ConnectionTypeEnum ConnectionType { get; set; }
  }
  [DataContractAttribute]
  public class AzureSubscriptionOut
  {
    [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = true)]
    public string FriendlyName { get; set; }
    [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = true)]
    public string SubscriptionId { get; set; }
    [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = true)]
    public Boolean IsAllowManagement { get; set; }
    /// <summary>
    /// Order values run one lower than in AzureSubscription because there is no certificate member.
    /// </summary>
    [DataMember(Order = 3)]
    public Int32 ConnectionId { get; set; }
    [DataMember(Order = 4)]
    public ConnectionTypeEnum ConnectionType { get; set; }
    public AzureSubscriptionOut() { }
    /// <summary>
    /// A null subscription throws NullReferenceException at the first assignment.
    /// </summary>
    public AzureSubscriptionOut(AzureSubscription subscription)
    {
      this.FriendlyName = subscription.FriendlyName;
      this.SubscriptionId = subscription.SubscriptionId;
      this.IsAllowManagement = subscription.IsAllowManagement;
      this.ConnectionId = subscription.ConnectionId;
      this.ConnectionType = subscription.ConnectionType;
    }
  }
}
