/*
 * Event arguments that carry one endpoint string for an API request.
 */
using System;

namespace Sidelines.App.Domain
{
    public class ApiRequestArgs : EventArgs
    {
        public string Endpoint { get; set; }
    }
}
