/*
 * Pairs a server host with a referrer's public manager guid.
 */
using System;

namespace Sidelines.ViewModels.Hub
{
    public class GetReferralCodeInfoVm
    {
        public string ServerHost { get; set; }
        public Guid ReferrerPublicManagerGuid { get; set; }
    }
}
