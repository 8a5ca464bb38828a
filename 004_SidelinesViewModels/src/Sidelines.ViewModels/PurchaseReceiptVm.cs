/*
 * Receipt fields with no JsonProperty attributes, so Newtonsoft uses the property names as keys.
 * OrderDateUtcTicks is a DateTime, not a long.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PurchaseReceiptVm
	{
		public string ManagerId { get; set; }
		public string Email { get; set; }
		public string OrderNumber { get; set; }
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
		public DateTime OrderDateUtcTicks { get; set; }
	}
}
