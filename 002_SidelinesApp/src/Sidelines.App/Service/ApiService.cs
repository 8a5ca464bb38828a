/*
 * Wraps each game-server endpoint the app calls in a small method. Each one builds an anonymous
 * JSON payload, usually the manager id and account email from Pref, and hands it to Post. Post
 * sends gzipped JSON to Pref.ServerHost + "/api/" + endpoint through one shared HttpClient that is
 * recreated after ten minutes. PostInner first fills in a missing server host from the hub, then
 * retries failed calls with growing delays unless the caller passed canRetry false, and turns a
 * final failure into a response of the requested type with result code 270 and a readable
 * description. Event codes polled from the server are deduplicated, dispatched to refresh jobs,
 * Data updates or messages, and then deleted on the server. The last three methods call the hub at
 * Pref.HubHost instead, each with its own loop of up to twenty tries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Sidelines.ViewModels.Hub;
using Sidelines.ViewModels.InitData;

namespace Sidelines.App.Service
{
    public class ApiService : ServiceBase
    {
        /// <summary>
        /// Sent as publicAccessKey in the body of the two hub POST requests at the end of the
        /// class; game-server calls never include it.
        /// </summary>
        private readonly Guid _hubPublicAccessKey = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Upper bound on attempts in PostInner. Tries 1 to 4 may start another attempt, and try 5
        /// rethrows into the failure path. The waits between attempts are 1, 2, 3 and 4 seconds, so
        /// about 10 seconds of waiting in total, not counting the 20-second request timeouts.
        /// </summary>
        private const int MaxNumApiCallTries = 5;
        /// <summary>
        /// Set only by CreateNewHttpClient. The HttpClient getter compares it with the current UTC
        /// time to decide when to replace the client.
        /// </summary>
        private DateTime _httpClientCreationTimeUtc;
        /// <summary>
        /// Created lazily and shared by every request, game-server and hub alike. Read it through
        /// the HttpClient property so the age check runs.
        /// </summary>
        private HttpClient _httpClient;

        public ApiService()
        {
        }

        /// <summary>
        /// Returns the shared client, creating it on first use and replacing it once it is more
        /// than 10 minutes old. The age is checked only when a request asks for the client, so an
        /// idle client stays in place until the next call.
        /// </summary>
        private HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    CreateNewHttpClient();
                }
                else
                {
                    //HTTP client gets disconnected later on. So to be safe we create new one after some time.
                    if (DateTime.UtcNow.Subtract(_httpClientCreationTimeUtc).TotalMinutes > 10) //10 mins
                    {
                        // Example: a client created at minute 0 is reused by a call at minute 9
                        // and is disposed and replaced by the first call after minute 10.
                        _httpClient.Dispose();
                        CreateNewHttpClient();
                    }
                }
                return _httpClient;
            }
        }

        /// <summary>
        /// HttpClient cancels any request that takes longer than 20 seconds. The cancellation
        /// surfaces as an OperationCanceledException (TaskCanceledException) and enters PostInner's
        /// retry path like any network error.
        /// </summary>
        private void CreateNewHttpClient()
        {
            _httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(20)};
            _httpClientCreationTimeUtc = DateTime.UtcNow;
        }
        
        /// <summary>
        /// Runs PostInner on the thread pool, so serialization and request setup run off the
        /// caller's thread. The retry inside PostInner calls back into Post, so each attempt gets
        /// its own Task.Run.
        /// </summary>
        private Task<T> Post<T>(string endpoint, object options, int tryNum = 1, bool canRetry = true) where T : BasicResponseVm, new()
        {
            return Task.Run(() => PostInner<T>(endpoint, options, tryNum, canRetry));
        }

        /// <summary>
        /// Makes one attempt. Order: resolve the host, serialize the options, POST, check the
        /// status, deserialize into T, pass on maintenance info, return. A failure in the inner try
        /// either starts a recursive Post with tryNum + 1 or is rethrown to the outer catch. The
        /// recursive call's own outer catch handles its final failure, so its result is returned
        /// here unchanged. The outer catch never rethrows; it returns a new T with ResultCode 270.
        /// A 2xx response with null Content returns null.
        /// </summary>
        private async Task<T> PostInner<T>(string endpoint, object options, int tryNum = 1, bool canRetry = true) where T : BasicResponseVm, new()
        {
            // Length on a null host gives null, and null < 5 is false. So only a non-null host
            // shorter than five characters, such as an empty string, triggers the hub lookup.
            if (Pref.ServerHost?.Length < 5)
            {
                await AttemptToGetServerHostFromHubAsync(endpoint);
            }
            // Checked again after the lookup. It is true only if the host is still too short, and
            // that adds a 45-second wait before each retry.
            bool isMissingHost = Pref.ServerHost?.Length < 5;

           
            var uri = Pref.ServerHost + "/api/" + endpoint;
            // No query string is ever appended, so this holds the same text as uri.
            var uriWithQueryStrings = uri;
            // Each attempt builds its own content from a fresh Json.NET serialization of options;
            // a retry builds a new one in the recursive call.
            var gzippedContent = new GzippedContent(new StringContent(JsonConvert.SerializeObject(options), System.Text.Encoding.UTF8, "application/json"));

            // GetEventCodes and GetPubChat are left out of the per-attempt telemetry line; a null
            // endpoint also skips it.
            if (endpoint != null && !endpoint.IsOneOf(new string[] { "GetEventCodes", "GetPubChat" }))
            {
                // Written once per attempt, so a call that retries logs one line per try with its
                // number.
                Toolkit.Tele($"API uri: {uri}, try {tryNum}, canRetry: {(canRetry ? "yes" : "no")}");
            }

            HttpResponseMessage response = null;
            try
            {
                try
                {
                    // A non-2xx status does not throw by itself; the check below turns it into an
                    // exception so it takes the same retry path as network errors.
                    response = await HttpClient.PostAsync(uriWithQueryStrings, gzippedContent);
                
                    // Records the endpoint plus the millisecond component of the current time (0
                    // to 999), not a full timestamp.
                    Data.NotifyNewApiRequestDebugInfo(endpoint + $" {DateTime.UtcNow.Millisecond}");

                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        Toolkit.Tele($"Uri {uri} response {response}");
                        // Because the message is empty, the final description for this case
                        // carries only the status code and reason phrase; an empty msg is not
                        // appended.
                        throw new Exception(string.Empty);
                    }

                    {
                        if (response.Content != null)
                        {
                            // The body is read only after the status check, so error bodies are
                            // never deserialized into T.
                            var dataString = await response.Content.ReadAsStringAsync();
                            // A body that is the JSON null literal yields null. That null is still
                            // returned, and SetMaintenanceInfo is skipped.
                            var data = JsonConvert.DeserializeObject<T>(dataString);

                            // ResultCode is printed as a number, then the text "RC 1" is replaced
                            // with "OK", so a result code of 1 logs as "response OK".
                            Toolkit.Tele($"Uri {uri} response RC {data?.ResultCode.ToString() ?? "n/a"}".ReplaceSafe("RC 1", "OK"));
                            
                            if (Data != null && data != null)
                            {
                                // Every non-null parsed response passes through here, so Data's
                                // maintenance state is updated on every endpoint call, not only on
                                // IsMaintenance.
                                await Data.SetMaintenanceInfo(data);
                            }

                            return data;
                        }
                        else
                        {
                            // Control then leaves both try blocks and reaches the return null
                            // below, with no retry and no failure response.
                            Toolkit.LogErrorText("response.content == null for uri " + uri);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failed attempt is reported with its exception message, whether it will
                    // be retried or not.
                    Data.NotifyNewApiRequestDebugInfo(endpoint + " " + ex.Message);
                    
                    // Android: don't hide in the background. Only bother user if the app is in view.
                    var isAppVisible = AndroidHooks.IsAppVisible.Invoke();

                    // Retrying stops in three cases: the caller passed canRetry false, this was
                    // try 5, or the app is not visible. Example: with canRetry true and the app
                    // visible, a timeout on try 2 waits 2 seconds and starts try 3. The same
                    // timeout while the app is hidden goes straight to the failure response.
                    if (!canRetry || tryNum >= MaxNumApiCallTries || !isAppVisible)
                    {
                        // Only unexpected failures are logged as exceptions, and only while the
                        // app is visible. Excluded are socket, HTTP-request and cancellation
                        // exceptions, statuses 502, 404, 503 and 403, and messages containing the
                        // listed connection-error texts. When no response arrived, each
                        // response?.StatusCode != X is null != X, which is true, so the status
                        // tests do not exclude the error.
                        if (isAppVisible && !(ex is SocketException) && !(ex is HttpRequestException) && !(ex is OperationCanceledException) && response?.StatusCode != HttpStatusCode.BadGateway
                                         && response?.StatusCode != HttpStatusCode.NotFound
                                         && response?.StatusCode != HttpStatusCode.ServiceUnavailable && response?.StatusCode != HttpStatusCode.Forbidden && !(ex.Message?.ContainsCi("No address associated with hostname") ?? false)
                                         && !(ex.Message?.ContainsCi("Socket closed") ?? false) && !(ex.Message?.ContainsCi("Failed to connect to") ?? false) && !(ex.Message?.ContainsCi("Software caused connection abort") ?? false))
                        {
                            // Java and Javax network, SSL and certificate-path exception texts are
                            // also kept out of the exception log.
                            if (!IsJavaNetworkException(ex.Message))
                            {
                                Toolkit.LogException(ex, $"API uri {uri}: " + ex.Message);
                            }
                        }
                        // Rethrowing lands in the outer catch, which turns the error into a
                        // failure response, so callers of Post do not receive this exception.
                        throw;
                    }
                    else
                    {
                        if (isMissingHost)
                        {
                            // With no usable host the URI is just "/api/" + endpoint. The longer
                            // wait gives Pref.ServerHost time to be set before the next attempt,
                            // which runs the hub lookup again while the host is still short.
                            Toolkit.LogErrorText("Post api call to " + endpoint + " with no serverhost. Waiting +45s before retry.");
                            await Task.Delay(45000);
                        }
                        // Linear backoff: try 1 waits 1 s, try 2 waits 2 s, and so on. With a
                        // missing host, try 1 waits 46 s in total.
                        await Task.Delay(1000 * tryNum);
                        // canRetry is left at its default of true, the same value that led into
                        // this branch.
                        return await Post<T>(endpoint, options, tryNum + 1);
                    }
                }

                // Reached only when a 2xx response had null Content.
                return null;
            }
            catch (Exception generalErrorAfterRetries)
            {
                string errorTextShown;
                // Xamarin.Essentials connectivity decides between a generic no-internet text and a
                // detailed description built from the response and the exception.
                if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    errorTextShown = "No internet connection? Unable to detect network access for your device!";
                }
                else
                {
                    string host = Pref.ServerHost.ReplaceSafe("https://", string.Empty);
                    string msg = generalErrorAfterRetries.Message.ReplaceSafe(host, "[game server]");
                    // StatusCode is empty when no response arrived. Example for a 502: "Request:
                    // GetClubInfo | StatusCode: BadGateway | No contact with game server". The
                    // reason phrase is omitted for BadGateway, and the empty message from the
                    // status check adds nothing.
                    errorTextShown = "Request: " + endpoint + " | StatusCode: " + response?.StatusCode;

                    // With no response the comparison is null == true, which is false, so the
                    // reason is skipped.
                    if (response?.ReasonPhrase.IsNotEmpty() == true && response.StatusCode != HttpStatusCode.BadGateway)
                    {
                        errorTextShown += " | Reason: " + response.ReasonPhrase;
                    }

                    if (msg.IsNotEmpty())
                    {
                        errorTextShown += " | " + msg;
                    }

                    if (response?.StatusCode == HttpStatusCode.BadGateway)
                    {
                        errorTextShown += " | No contact with game server";
                    }
                }

                // The result code is fixed at 270 for this synthesized response. Description
                // carries the text built above, with "StatusCode: Forbidden" rewritten to
                // "StatusCode: ServerUnavailable".
                T result = new T()
                {
                    ResultCode = 270,
                    MaintenanceInfo = new MaintenanceInfoVm() { Description = errorTextShown.ReplaceSafe("StatusCode: Forbidden", "StatusCode: ServerUnavailable") },
                };
                
                if (Data != null)
                {
                    // The failure response goes through SetMaintenanceInfo exactly as a parsed
                    // server response does.
                    await Data.SetMaintenanceInfo(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Tests the message with ContainsCi against four Java and Javax exception type names for
        /// SSL, socket and certificate-path errors. A null message returns false.
        /// </summary>
        private bool IsJavaNetworkException(string msg)
        {
            if (msg == null)
            {
                return false;
            }

            return msg.ContainsCi("Javax.Net.Ssl.SSLException") ||
                   msg.ContainsCi("Javax.Net.Ssl.SSLHandshakeException") ||
                   msg.ContainsCi("Java.Net.SocketException") ||
                   msg.ContainsCi("Java.Security.Cert.CertPathValidatorException");
        }

        /// <summary>
        /// Builds one log line describing the lookup and writes it with LogErrorText in every case,
        /// even when there is no account email and nothing is looked up. With an email, the hub's
        /// host is accepted only if the hub returned an email equal to Pref.AccountEmail by
        /// EqualsCi and a host of at least five characters. Otherwise, or when the hub returned
        /// nothing, Pref.ServerHost becomes Toolkit.DefaultServerHost.
        /// </summary>
        private async Task AttemptToGetServerHostFromHubAsync(string endpointTriedWithNoHost)
        {
            var log = "Tried post to " + endpointTriedWithNoHost + " without host. Email=" + Pref?.AccountEmail + ". Mgr=" + ClubInfo?.ManagerName + ". ";
            if (Pref?.AccountEmail.IsNotEmpty() == true)
            {
                // This can take many seconds: up to 20 attempts, with waits growing by 250 ms
                // after each exception.
                var hubAccount = await Api.GetHubAccountAsync(Pref.AccountEmail);

                if (hubAccount != null)
                {
                    log += "Hub says email=" + (hubAccount.Email ?? "?") + ", host=" + (hubAccount.ServerHost ?? "?") + ". ";

                    // Five characters is the same minimum PostInner uses to treat a host as
                    // present, so an accepted host stops further lookups.
                    if (!string.IsNullOrEmpty(hubAccount.Email) && hubAccount.Email.EqualsCi(Pref.AccountEmail) && hubAccount.ServerHost?.Length >= 5)
                    {
                        // The host is stored in Pref, so later calls in PostInner skip the lookup.
                        Pref.ServerHost = hubAccount.ServerHost;
                    }
                    else
                    {
                        // Setting the default host also meets the five-character check in
                        // PostInner when it is at least that long, which ends further lookups.
                        Pref.ServerHost = Toolkit.DefaultServerHost;
                        log += "Hub bad host. Force host EW. Pref=" + Pref.ServerHost + ". ";
                    }
                }
                else
                {
                    Pref.ServerHost = Toolkit.DefaultServerHost;
                    log += "Hub acc=null. Force host EW. Pref=" + Pref.ServerHost + ". ";
                }
            }

            Toolkit.LogErrorText(log);
        }

        /// <summary>
        /// Does nothing and completes at once; HandleEventCodeAsync still awaits it for every code.
        /// </summary>
        public Task LogDebug(string info)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and they cannot observe its
        /// exceptions. Codes are handled one at a time in ascending order and are deleted on the
        /// server only after all of them have been handled. Example: [5, 2, 5] handles 2 and then
        /// 5, then deletes [5, 2].
        /// </summary>
        public async void GetAndHandleNewEventCodes()
        {
            var eventCodesResult = await GetEventCodes();

            // A null or non-success result skips both handling and deletion, so those codes are
            // left on the server.
            if (eventCodesResult?.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                // Distinct makes each code run once per poll, and the sort fixes the handling
                // order.
                var eventCodes = eventCodesResult.EventCodes.Distinct().OrderBy(x => x).ToList();
                if (eventCodes.Any())
                {
                    foreach (var eventCode in eventCodes)
                    {
                        await HandleEventCodeAsync(eventCode);
                    }

                    // Deletion is rebuilt from the original list without sorting and sent as a
                    // single attempt. Nothing here deletes the codes later if this call fails.
                    await DelEventCodes(eventCodesResult.EventCodes.Distinct().ToArray());
                }
            }
        }

        /// <summary>
        /// Maps one event code to an action; a code that matches no branch is ignored. Codes 1 to 6
        /// trigger data refreshes, the shared constants create messages or a notification, and 101,
        /// 102, 104 and 105 handle tournament and friendly events. Branches are tested in order, so
        /// if a shared constant equalled a literal code, the earlier branch would win.
        /// </summary>
        private async Task HandleEventCodeAsync(int code)
        {
            await App.Api.LogDebug($"App received event code {code}");

            // Club info is refreshed only when a server host of at least five characters is set;
            // with a shorter or null host this branch is skipped.
            if (code == 1 && Pref?.ServerHost?.Length >= 5)
            {
                await Data.UpdateClubInfo();
            }
            else if (code == 3)
            {
                // Codes 3, 2 and 4 each run a named job of PeriodicRefreshService through RunNow;
                // the job is chosen by its name string.
                await App.PeriodicRefreshService.RunNow("TournamentInfoRefresh");
            }
            else if (code == 2)
            {
                await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
            }
            else if (code == 4)
            {
                await App.PeriodicRefreshService.RunNow("UpdateDailyChallenge");
            }
            else if (code == 5)
            {
                // Code 5 refreshes the sponsor deal only once ClubInfo reports sponsorship deals
                // as unlocked; otherwise it does nothing.
                if (ClubInfo.HasUnlockedSponsorshipDeals)
                {
                    await Data.UpdateMySponsorDeal(); //E.g. accept tournament offer, or when earnings equal or drop below threshold
                }
            }
            else if (code == 6) //assistant event
            {
                await Data.UpdateMyAssistant();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgPromoted) //promoted
            {
                App.MessageService.CreateMsgPromoted();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgRelegated) //relegated
            {
                App.MessageService.CreateMsgRelegated();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgScoutMissionDone) //scout mission is done
            {
                await App.MessageService.CreateMsgScoutMissionDone();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgStadiumUpgradeComplete) //stadium upgrade complete
            {
                App.MessageService.CreateMsgStadiumUpgradeComplete();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgSkillsCanDecreaseDueToBadEconomy)
            {
                await App.MessageService.CreateMsgSkillsCanDecreaseDueToBadEconomy();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgYouAreTheNewPubOwner)
            {
                App.MessageService.CreateMsgYouAreTheNewPubOwner();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgYouWereKickedFromPub)
            {
                await App.MessageService.CreateMsgYouWereKickedFromPub();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgSponsorshipExpired)
            {
                await App.MessageService.CreateMsgSponsorshipExpired();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.CreateMsgNewSeasonMission)
            {
                await App.MessageService.CreateMsgNewSeasonMission();
            }
            else if (code == Sidelines.Shared.SharedConsts.EventCode.SoldSomeoneMsg)
            {
                // This code shows a notification instead of adding a message.
                App.Toolkit.Notify("One of your players listed on the market was sold!");
            }
            else if (code == 104)
                await App.MessageService.AddMessageAsync("Well done placing #1 in your tournament group! You are through to the next stage!", flagAsNew: true);
            else if (code == 105)
                await App.MessageService.AddMessageAsync("Well done placing #2 in your tournament group! You are through to the next stage!", flagAsNew: true);
            else if (code == 102) //tournament match retrieved
            {
                // Waits through Toolkit.WaitFor until the match tab page exists. If WaitFor
                // reports false, the event is dropped.
                var ok = await App.Toolkit.WaitFor(() => App.Page?.MatchTabFindMatch != null, "MatchTabFindMatch tab to load, to show tournament match retrieved");
                if (ok)
                {
                    await App.Page.MatchTabFindMatch.OnTournamentMatchPlayedAsync();
                }
            }
            else if (code == 101) //player has accepted our friendly invite
            {
                // Same wait as for code 102; the accepted friendly is dropped if the tab never
                // appears.
                var ok = await App.Toolkit.WaitFor(() => App.Page?.MatchTabFindMatch != null, "MatchTabFindMatch tab to load, to show friendly match that someone accepted");
                if (ok)
                {
                    App.Page.MatchTabFindMatch.OnSomeoneAcceptingMyFriendly();
                }
            }
        }

        /// <summary>
        /// These read Pref on each access, so a payload built after Pref changes carries the new
        /// values.
        /// </summary>
        private Guid ManagerId => Pref.ManagerId;
        private string AccountEmail => Pref.AccountEmail;
        /// <summary>
        /// Default payload for most endpoints, {managerId, email}, built as a new anonymous object
        /// on each call.
        /// </summary>
        private object ManagerIdAndEmail => new {managerId = ManagerId, email = AccountEmail};

        /// <summary>
        /// Adds Consts.AppVerificationId. Only GetClubInfo uses it; GetStartPackage and
        /// CreateManager build the verification id into their own payloads.
        /// </summary>
        private object ManagerIdAndEmailAndVerificationId => new { managerId = ManagerId, email = AccountEmail, appVerificationId = Consts.AppVerificationId, };

        /// <summary>
        /// Like every wrapper below, returns the deserialized response or, after a final failure, a
        /// response with ResultCode 270. With canRetry left at its default, a wrapper makes up to
        /// five attempts.
        /// </summary>
        public Task<BasicResponseVm> IsMaintenance()
        {
            return Post<BasicResponseVm>("GetIsMaintenance", ManagerIdAndEmail);
        }

        public Task<InitDataVm> GetInitData()
        {
            return Post<InitDataVm>("GetInitData", ManagerIdAndEmail);
        }

        /// <summary>
        /// Client facts (app version, match speed, device RAM) are sent along with the identity and
        /// verification id.
        /// </summary>
        public Task<StartPackageVm> GetStartPackage(short appVersionNumber, short matchSpeed, int deviceTotalRam)
        {
            return Post<StartPackageVm>("GetStartPackage",
                new
                {
                    managerId = ManagerId,
                    email = AccountEmail,
                    appVerificationId = Consts.AppVerificationId,
                    appVersionNumber, 
                    matchSpeed,
                    deviceTotalRam,
                });
        }

        public Task<ClubInfoVm> GetClubInfo()
        {
            return Post<ClubInfoVm>("GetClubInfo", ManagerIdAndEmailAndVerificationId);
        }

        public Task<PlayerListVm> GetPlayerList()
        {
            return Post<PlayerListVm>("GetMyPlayersList", ManagerIdAndEmail);
        }

        public Task<PlayerLookupVm> LookupPlayer(Guid playerGuid)
        {
            return Post<PlayerLookupVm>("LookupPlayer", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<DivisionVm> GetDivision(byte id = 0)
        {
            return Post<DivisionVm>("GetDivision", new { managerId = ManagerId, email = AccountEmail, id, });
        }

        public Task<PublicManagerInfoVm> GetPublicManagerInfo(Guid publicManagerGuid)
        {
            return Post<PublicManagerInfoVm>("GetPublicManagerInfo", new { managerId = ManagerId, email = AccountEmail, publicManagerGuid, });
        }

        public Task<SpotlightExtVm> GetSpotlightExt()
        {
            return Post<SpotlightExtVm>("GetSpotlightExt", ManagerIdAndEmail);
        }

        public Task<PubEntryVm> GetMyPubInfo()
        {
            return Post<PubEntryVm>("GetMyPubInfo", ManagerIdAndEmail);
        }

        /// <summary>
        /// since defaults to 0. This endpoint is also kept out of PostInner's per-attempt telemetry
        /// line.
        /// </summary>
        public Task<PubChatVm> GetPubChat(long since = 0)
        {
            return Post<PubChatVm>("GetPubChat", new { managerId = ManagerId, email = AccountEmail, since, });
        }

        public Task<PubChatVm> GetPubChatHistory()
        {
            return Post<PubChatVm>("GetPubChatHistory", new { managerId = ManagerId, email = AccountEmail, });
        }

        /// <summary>
        /// The caller supplies lastRetrievedTransferId; this class does not track it.
        /// </summary>
        public Task<RecentTransfersVm> GetRecentTransfers(int lastRetrievedTransferId)
        {
            return Post<RecentTransfersVm>("GetRecentTransfers", new { managerId = ManagerId, email = AccountEmail, lastRetrievedTransferId, });
        }

        public Task<Tournament3InfoVm> GetTournamentInfo()
        {
            return Post<Tournament3InfoVm>("GetTournamentInfo", ManagerIdAndEmail);
        }

        public Task<BasicPlusOneVm> GetTournamentGroup(short groupId)
        {
            return Post<BasicPlusOneVm>("GetTournamentGroup", new { managerId = ManagerId, email = AccountEmail, groupId, });
        }

        public Task<BasicPlusOneVm> GetTournamentBranch(short branchId)
        {
            return Post<BasicPlusOneVm>("GetTournamentBranch", new { managerId = ManagerId, email = AccountEmail, branchId, });
        }

        public Task<CompleteMeritVm> CompleteMerit(int id)
        {
            return Post<CompleteMeritVm>("CompleteMerit", new { managerId = ManagerId, email = AccountEmail, id, });
        }

        public Task<CompleteMeritListVm> ClaimMostMeritRewards()
        {
            return Post<CompleteMeritListVm>("ClaimMostMeritRewards", new { managerId = ManagerId, email = AccountEmail, });
        }

        public Task<ZippedJsonVm> GetLastTournamentFinalZippedJson()
        {
            return Post<ZippedJsonVm>("GetLastTournamentFinalZippedJson", ManagerIdAndEmail);
        }

        public Task<ZippedJsonVm> GetLastTournamentMatchZippedJson()
        {
            return Post<ZippedJsonVm>("GetLastTournamentMatchZippedJson", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> BuyCashOffer(int offerId)
        {
            // canRetry false: a failed attempt goes straight to the failure response, so the
            // purchase request is sent at most once per call, even when its response is lost.
            return Post<BasicResponseVm>("BuyCashOffer", new { managerId = ManagerId, email = AccountEmail, offerId, }, canRetry: false);
        }

        public Task<BasicResponseVm> UpgradeStadium()
        {
            // Uses the default retries, unlike UpgradeStadiumQuality and UpgradeHealthClub below,
            // which make a single attempt.
            return Post<BasicResponseVm>("UpgradeStadium", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> UseFreeSeatUpgrade()
        {
            return Post<BasicResponseVm>("UseFreeSeatUpgrade", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> EstablishStadium()
        {
            return Post<BasicResponseVm>("EstablishStadium", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> UpgradeStadiumQuality()
        {
            // The endpoint name differs from the method name: this posts to UpgradeSeatQuality.
            return Post<BasicResponseVm>("UpgradeSeatQuality", ManagerIdAndEmail, canRetry: false);
        }

        public Task<BasicResponseVm> UpgradeHealthClub()
        {
            return Post<BasicResponseVm>("UpgradeHealthClub", ManagerIdAndEmail, canRetry: false);
        }

        public Task<BasicResponseVm> SetFreeBeerState(bool isEnabled)
        {
            return Post<BasicResponseVm>("SetFreeBeerState", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<NameChangeVm> SetStadiumName(string stadiumName)
        {
            return Post<NameChangeVm>("SetStadiumName", new { managerId = ManagerId, email = AccountEmail, stadiumName, }, canRetry: false);
        }

        public Task<NameChangeVm> SetTeamName(string teamName)
        {
            return Post<NameChangeVm>("SetTeamName", new { managerId = ManagerId, email = AccountEmail, teamName, }, canRetry: false);
        }

        public Task<NameChangeVm> ChangeManagerName(string newManagerName)
        {
            return Post<NameChangeVm>("ChangeManagerName", new { managerId = ManagerId, email = AccountEmail, newManagerName, }, canRetry: false);
        }

        public Task<BasicResponseVm> SetTicketPrice(short ticketPrice)
        {
            return Post<BasicResponseVm>("SetTicketPrice", new { managerId = ManagerId, email = AccountEmail, ticketPrice, });
        }

        public Task<MatchResultVm> RequestMatch()
        {
            return Post<MatchResultVm>("QueueForMatch", ManagerIdAndEmail, canRetry: false /*Prevent match being initiated twice by accident*/);
        }

        public Task<MatchResultVm> LeaveMatchQueue()
        {
            // Single attempt, like QueueForMatch above.
            return Post<MatchResultVm>("LeaveMatchQueue", ManagerIdAndEmail, canRetry: false);
        }

        public Task<EventCodeListVm> GetEventCodes()
        {
            // Its result feeds GetAndHandleNewEventCodes. The endpoint is also kept out of
            // PostInner's per-attempt telemetry line.
            return Post<EventCodeListVm>("GetEventCodes", ManagerIdAndEmail, canRetry: false /*Prevent event code being polled twice by accident*/);
        }

        private Task<BasicResponseVm> DelEventCodes(short[] codes)
        {
            // Called only from GetAndHandleNewEventCodes, with the distinct codes just handled.
            return Post<BasicResponseVm>("DelEventCodes", new { managerId = ManagerId, email = AccountEmail, codes = codes, }, canRetry: false /*Prevent event code being polled twice by accident*/);
        }

        public Task<ManagerIdAndNameVm> CreateManager(string managerName, string email, string serverHost, Guid referrerPublicManagerGuid)
        {
            // Sends no managerId; the body carries name, email, serverHost, verification id and
            // referrer guid. The request itself still goes to Pref.ServerHost, not to the
            // serverHost argument, so that host must already be set or be found through the hub
            // lookup.
            return Post<ManagerIdAndNameVm>("CreateManager", new { managerName, email, serverHost, appVerificationId = Consts.AppVerificationId, referrerPublicManagerGuid, });
        }

        public Task<PubListVm> FindOpenPubs(string nameFilter = "")
        {
            // nameFilter defaults to an empty string, which is sent as is.
            return Post<PubListVm>("FindOpenPubs", new { managerId = ManagerId, email = AccountEmail, nameFilter, });
        }

        public Task<JoinPubVm> JoinPub(Guid guid)
        {
            return Post<JoinPubVm>("JoinPub", new { managerId = ManagerId, email = AccountEmail, guid, });
        }

        public Task<CreatePubVm> CreatePub(string name, string description)
        {
            return Post<CreatePubVm>("CreatePub", new { managerId = ManagerId, email = AccountEmail, name, description, }, canRetry: false);
        }

        public Task<NameChangeVm> RenamePub(string newName)
        {
            return Post<NameChangeVm>("RenamePub", new { managerId = ManagerId, email = AccountEmail, newName, }, canRetry: false);
        }

        public Task<EditPubVm> EditPub(string description, byte maxNumMembers, byte divisionRequirement, int openState)
        {
            return Post<EditPubVm>("EditPub", new { managerId = ManagerId, email = AccountEmail, description, maxNumMembers, divisionRequirement, openState, });
        }

        public Task<JoinPubVm> LeavePub()
        {
            return Post<JoinPubVm>("LeavePub", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> WriteInPubChat(string text)
        {
            return Post<BasicResponseVm>("WriteInPubChat", new { managerId = ManagerId, email = AccountEmail, text, });
        }

        public Task<BasicResponseVm> PromotePubMember(Guid publicManagerGuid)
        {
            return Post<BasicResponseVm>("PromotePubMember", new { managerId = ManagerId, email = AccountEmail, publicManagerGuid, });
        }

        public Task<BasicResponseVm> DemotePubMember(Guid publicManagerGuid)
        {
            return Post<BasicResponseVm>("DemotePubMember", new { managerId = ManagerId, email = AccountEmail, publicManagerGuid, });
        }

        public Task<BasicResponseVm> KickPubMember(Guid publicManagerGuid)
        {
            return Post<BasicResponseVm>("KickPubMember", new { managerId = ManagerId, email = AccountEmail, publicManagerGuid, });
        }

        public Task<BasicResponseVm> IncreaseSquadCapacity()
        {
            return Post<BasicResponseVm>("IncreaseMaxSquadSize", ManagerIdAndEmail, canRetry: false);
        }

        public Task<BasicResponseVm> AutoRoster()
        {
            // The endpoint name differs: AutoAssignRoster. AssignRoster below posts to
            // AssignRosterNo.
            return Post<BasicResponseVm>("AutoAssignRoster", ManagerIdAndEmail);
        }

        public Task<AssignRosterResultVm> AssignRoster(Guid playerGuid, byte rosterNum)
        {
            return Post<AssignRosterResultVm>("AssignRosterNo", new { managerId = ManagerId, email = AccountEmail, playerGuid, rosterNum, });
        }

        public Task<BasicResponseVm> SetFormation(byte formationId)
        {
            return Post<BasicResponseVm>("SetFormation", new { managerId = ManagerId, email = AccountEmail, formationId, });
        }

        public Task<BasicResponseVm> SetPenaltyTaker(Guid playerGuid)
        {
            return Post<BasicResponseVm>("SetPenaltyTaker", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<BasicResponseVm> SetCornerTaker(Guid playerGuid)
        {
            return Post<BasicResponseVm>("SetCornerTaker", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<BasicResponseVm> SetCaptain(Guid playerGuid)
        {
            return Post<BasicResponseVm>("SetCaptain", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<BasicResponseVm> SetPlaystyle(byte positionId, byte playstyleId)
        {
            return Post<BasicResponseVm>("SetPlaystyle", new { managerId = ManagerId, email = AccountEmail, positionId, playstyleId, });
        }

        public Task<SackPlayerVm> SackPlayer(Guid playerGuid)
        {
            return Post<SackPlayerVm>("SackPlayer", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<SalaryChangedResponseVm> RaiseSalary(Guid playerGuid)
        {
            return Post<SalaryChangedResponseVm>("RaiseSalary", new { managerId = ManagerId, email = AccountEmail, playerGuid, }, canRetry: false);
        }

        public Task<SalaryChangedResponseVm> ResetRaises(Guid playerGuid)
        {
            return Post<SalaryChangedResponseVm>("ResetRaisesFree", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<SalaryChangedResponseVm> ResetRaisesPaid(Guid playerGuid)
        {
            return Post<SalaryChangedResponseVm>("ResetRaisesPaid", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<NameChangeVm> RenamePlayer(Guid playerGuid, string alias)
        {
            return Post<NameChangeVm>("RenamePlayer", new { managerId = ManagerId, email = AccountEmail, playerGuid, alias, });
        }

        public Task<ListPlayerForSaleVm> ListPlayerForSale(Guid playerGuid, long priceLong)
        {
            // Posts to ListPlayerForSaleNew, with the price sent as a long.
            return Post<ListPlayerForSaleVm>("ListPlayerForSaleNew", new { managerId = ManagerId, email = AccountEmail, playerGuid, priceLong, });
        }

        public Task<BasicResponseVm> UnlistPlayerForSale(Guid playerGuid)
        {
            return Post<BasicResponseVm>("UnlistPlayerForSale", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<BasicResponseVm> DeleteMe()
        {
            return Post<BasicResponseVm>("DeleteMe", ManagerIdAndEmail);
        }

        public Task<ManagerMaintenanceVm> ForgotManagerId(string email)
        {
            // Sends only the email, with no managerId; single attempt.
            return Post<ManagerMaintenanceVm>("ForgotManagerId", new { email, }, canRetry: false);
        }

        public Task<ManagerIdAndNameVm> ReclaimManagerId(string email, string code)
        {
            // Sends email and code with no managerId. The returned ManagerIdAndNameVm is handed to
            // the caller; nothing here stores it in Pref.
            return Post<ManagerIdAndNameVm>("ReclaimManagerId", new { email, code, }, canRetry: false);
        }

        public Task<SkillIncreaseResultVm> TrainingCampAndSpa()
        {
            return Post<SkillIncreaseResultVm>("TrainingCampAndSpa", ManagerIdAndEmail, canRetry: false /*Prevent resend twice*/);
        }

        public Task<ClaimFreeTokenOrCampVm> ClaimFreeTokens()
        {
            return Post<ClaimFreeTokenOrCampVm>("ClaimFreeTokens", ManagerIdAndEmail); //Allow retry as it only gives free MP if they have enough tokens, otherwise it fails
        }

        public Task<RewardVm> ClaimNextRisingD1Reward()
        {
            return Post<RewardVm>("ClaimNextRisingD1Reward", ManagerIdAndEmail, canRetry: false); //Prevent retry, could risk claim twice
        }

        public Task<MyAssistantInfoVm> GetMyAssistantInfo()
        {
            return Post<MyAssistantInfoVm>("GetMyAssistantInfo", ManagerIdAndEmail);
        }

        public Task<AssistantListVm> GetAssistantList()
        {
            return Post<AssistantListVm>("GetAssistantList", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> HireAssistant(int id)
        {
            return Post<BasicResponseVm>("HireAssistant", new { managerId = ManagerId, email = AccountEmail, id, });
        }

        public Task<BasicResponseVm> OnMessagesReceived(long newestMessageUtcTicks)
        {
            return Post<BasicResponseVm>("OnMessagesReceived", new { managerId = ManagerId, email = AccountEmail, newestMessageUtcTicks, });
        }

        public Task<BasicResponseVm> SackAssistant()
        {
            return Post<BasicResponseVm>("SackAssistant", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> SignScoutedPlayer(bool isPlayerTwo)
        {
            return Post<BasicResponseVm>("SignScoutedPlayer", new { managerId = ManagerId, email = AccountEmail, isPlayerTwo, });
        }

        public Task<BasicResponseVm> DiscardScoutedPlayer(bool isPlayerTwo)
        {
            return Post<BasicResponseVm>("DiscardScoutedPlayer", new { managerId = ManagerId, email = AccountEmail, isPlayerTwo, });
        }

        public Task<SendAssistantOnScoutMissionVm> SendAssistantOnScoutMission(int workHarderLevel, int workFasterLevel)
        {
            return Post<SendAssistantOnScoutMissionVm>("SendAssistantOnScoutMission", new { managerId = ManagerId, email = AccountEmail, workHarderLevel, workFasterLevel, });
        }

        public Task<PurchaseResponseVm> ClaimPurchase(PurchaseReceiptVm receipt)
        {
            // The receipt object itself is the payload; no managerId or email is added here.
            return Post<PurchaseResponseVm>("ClaimPurchase", receipt);
        }

        public Task<PurchaseAuthorizationResponseVm> RequestPurchaseAuthorization()
        {
            return Post<PurchaseAuthorizationResponseVm>("RequestPurchaseAuthorization", ManagerIdAndEmail);
        }

        public Task<PlayerForSaleListVm> GetPlayersOnMarketPlace(PlayerSearchCriteriaVm searchCriteria)
        {
            // searchCriteria is nested as its own JSON object inside the payload.
            return Post<PlayerForSaleListVm>("GetPlayersOnMarketPlace", new { managerId = ManagerId, email = AccountEmail, searchCriteria = searchCriteria, });
        }

        public Task<BasicResponseVm> SignPlayer(Guid playerGuid)
        {
            return Post<BasicResponseVm>("SignPlayer", new { managerId = ManagerId, email = AccountEmail, playerGuid, });
        }

        public Task<BasicResponseVm> JoinTournament()
        {
            return Post<BasicResponseVm>("JoinTournament", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> LinkPlayer(Guid playerGuid, string name)
        {
            return Post<BasicResponseVm>("LinkPlayer", new { managerId = ManagerId, email = AccountEmail, playerGuid, playerName = name, });
        }

        public Task<BasicResponseVm> InviteToFriendly(string invitationMessage)
        {
            return Post<BasicResponseVm>("InviteToFriendly", new { managerId = ManagerId, email = AccountEmail, invitationMessage, });
        }

        public Task<BasicResponseVm> AcceptFriendlyInvite(Guid matchId)
        {
            return Post<BasicResponseVm>("AcceptFriendlyInvite", new { managerId = ManagerId, email = AccountEmail, matchId, });
        }

        public Task<BasicResponseVm> CancelFriendlyInvite(Guid matchId)
        {
            return Post<BasicResponseVm>("CancelFriendlyInvite", new { managerId = ManagerId, email = AccountEmail, matchId, });
        }

        public Task<SponsorDealListVm> PresentSponsorDeals()
        {
            return Post<SponsorDealListVm>("PresentSponsorDeals", ManagerIdAndEmail);
        }

        public Task<MySponsorDealVm> MySponsorDeal()
        {
            return Post<MySponsorDealVm>("MySponsorDeal", ManagerIdAndEmail);
        }

        public Task<SignSponsorDealVm> SignSponsorDeal(int id)
        {
            return Post<SignSponsorDealVm>("SignSponsorDeal", new { managerId = ManagerId, email = AccountEmail, id, });
        }

        public Task<ClaimSponsorDealBonusVm> ClaimSponsorDealBonus()
        {
            return Post<ClaimSponsorDealBonusVm>("ClaimSponsorDealBonus", ManagerIdAndEmail);
        }

        public Task<DailyChallengeVm> GetDailyChallengeInfo()
        {
            return Post<DailyChallengeVm>("GetDailyChallengeInfo", ManagerIdAndEmail);
        }

        public Task<WeeklyChallengeVm> GetWeeklyChallengeInfo()
        {
            return Post<WeeklyChallengeVm>("GetWeeklyChallengeInfo", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> DeliverDailyQuest()
        {
            return Post<BasicResponseVm>("DeliverDailyQuest", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> AcceptDailyQuest()
        {
            return Post<BasicResponseVm>("AcceptDailyQuest", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> ShowSupporterBadge(bool isEnabled)
        {
            return Post<BasicResponseVm>("ShowSupporterBadge", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> UsePinkStar(bool isEnabled)
        {
            return Post<BasicResponseVm>("UsePinkStar", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> ShowPremium(bool isEnabled)
        {
            return Post<BasicResponseVm>("ShowPremium", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<GetFreePremiumVm> GetFreePremium()
        {
            return Post<GetFreePremiumVm>("GetFreePremium", new { managerId = ManagerId, email = AccountEmail, });
        }

        public Task<BasicResponseVm> SetPremiumAutoDailyOnOff(bool isEnabled)
        {
            return Post<BasicResponseVm>("SetPremiumAutoDailyOnOff", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> KeepMyMeritsPrivate(bool isEnabled)
        {
            return Post<BasicResponseVm>("KeepMyMeritsPrivate", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> DontPubPostAboutMyMatches(bool isEnabled)
        {
            return Post<BasicResponseVm>("DontPubPostAboutMyMatches", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> SelectReserveByRating(bool isEnabled)
        {
            // Method and endpoint names differ: this posts to SelectReserveBySkill.
            return Post<BasicResponseVm>("SelectReserveBySkill", new { managerId = ManagerId, email = AccountEmail, isEnabled, });
        }

        public Task<BasicResponseVm> SaveNumReservedWages(byte numReservedSalaries)
        {
            // Method and endpoint names differ: this posts to SaveNumReservedSalaries, with the
            // count as a byte (0 to 255).
            return Post<BasicResponseVm>("SaveNumReservedSalaries", new { managerId = ManagerId, email = AccountEmail, numReservedSalaries, });
        }

        public Task<BasicResponseVm> HireTrainer(short trainerId)
        {
            return Post<BasicResponseVm>("HireTrainer", new { managerId = ManagerId, email = AccountEmail, trainerId = trainerId, });
        }

        public Task<BasicResponseVm> FireTrainer(short trainerId)
        {
            return Post<BasicResponseVm>("FireTrainer", new { managerId = ManagerId, email = AccountEmail, trainerId = trainerId, });
        }

        public Task<BasicResponseVm> SaveTrainingSetup(TrainingSetupVm setup)
        {
            return Post<BasicResponseVm>("SaveTrainingSetup", new { managerId = ManagerId, email = AccountEmail, setup, });
        }

        public Task<CustomRatingSetupVm> SaveCustomRatingSetup(CustomRatingSetupVm setup, byte positionId)
        {
            // The response type is CustomRatingSetupVm, so Post's constraint requires it to derive
            // from BasicResponseVm and have a parameterless constructor.
            return Post<CustomRatingSetupVm>("SaveCustomRatingSetup", new { managerId = ManagerId, email = AccountEmail, positionId = positionId, setup, });
        }

        public Task<BasicResponseVm> ChooseStartingPlayers(HashSet<Guid> playerGuidsToKeep)
        {
            // Json.NET writes the HashSet as a JSON array of guids.
            return Post<BasicResponseVm>("ChooseStartingPlayers", new { managerId = ManagerId, email = AccountEmail, playerGuidsToKeep, });
        }

        public Task<TrainingSessionResultVm> StartTraining()
        {
            return Post<TrainingSessionResultVm>("StartTraining", ManagerIdAndEmail, canRetry: false);
        }

        public Task<InstantPromotionResultVm> InstantPromotion()
        {
            // Method and endpoint names differ: this posts to ImmediatePromotion.
            return Post<InstantPromotionResultVm>("ImmediatePromotion", ManagerIdAndEmail);
        }

        public Task<HireMoreStadiumCapacityWorkersResult> HireMoreStadiumCapacityWorkers(int number)
        {
            // Single attempt, so a lost response never sends the worker hire twice.
            return Post<HireMoreStadiumCapacityWorkersResult>("HireMoreStadiumCapacityWorkers", new { managerId = ManagerId, email = AccountEmail, number, }, canRetry: false);
        }

        public Task<TicketPriceRecommendationVm> RecommendTicketPrice()
        {
            return Post<TicketPriceRecommendationVm>("RecommendTicketPrice", ManagerIdAndEmail, canRetry: false);
        }

        public Task<BasicResponseVm> SetOmNomMeritComplete()
        {
            return Post<BasicResponseVm>("SetOmNomMeritComplete", ManagerIdAndEmail);
        }

        public Task<BasicResponseVm> SetTutorialProgress(byte tutorialStep)
        {
            return Post<BasicResponseVm>("SetTutorialProgress", new { managerId = ManagerId, email = AccountEmail, tutorialStep, });
        }

        public Task<MatchResultVm> Spectate(Guid matchId)
        {
            return Post<MatchResultVm>("Spectate", new { managerId = ManagerId, email = AccountEmail, matchId, }, canRetry: false);
        }

        public Task<BasicResponseVm> SetMyReferralCode(string code)
        {
            return Post<BasicResponseVm>("SetMyReferralCode", new { managerId = ManagerId, email = AccountEmail, code, });
        }

        public Task<BasicResponseVm> SetPosition(Guid playerGuid, byte newPositionId)
        {
            return Post<BasicResponseVm>("SetPosition", new { managerId = ManagerId, email = AccountEmail, playerGuid, newPositionId, });
        }

        public Task<SaveMatchRulesSetupResponseVm> SaveMatchRules(MatchRulesSetupVm setup)
        {
            return Post<SaveMatchRulesSetupResponseVm>("SaveMatchRules", new { managerId = ManagerId, email = AccountEmail, setup = setup, });
        }

        public Task<MatchRulesSetupVm> GetMatchRulesSetupAsync()
        {
            // MatchRulesSetupVm is used as the response type, so it too must satisfy Post's
            // BasicResponseVm constraint.
            return Post<MatchRulesSetupVm>("GetMatchRulesSetup", new { managerId = ManagerId, email = AccountEmail, });
        }

        public Task<CostVm> StartNewWeeklyChallenge()
        {
            return Post<CostVm>("StartNewWeeklyChallenge", new { managerId = ManagerId, email = AccountEmail, }, canRetry: false);
        }

        public Task<MatchResultVm> PlayNextWeeklyChallengeMatch()
        {
            return Post<MatchResultVm>("PlayNextWeeklyChallengeMatch", new { managerId = ManagerId, email = AccountEmail, }, canRetry: false);
        }

        public Task<BasicResponseVm> ClearShirtFor(Guid playerGuid)
        {
            return Post<BasicResponseVm>("ClearShirtFor", new { managerId = ManagerId, email = AccountEmail, playerGuid, }, canRetry: false);
        }

        public Task<UnlockNextD1SeasonMissionResponseVm> UnlockNextD1SeasonMission()
        {
            return Post<UnlockNextD1SeasonMissionResponseVm>("UnlockNextD1SeasonMission", new { managerId = ManagerId, email = AccountEmail, }, canRetry: false);
        }

        public Task<BasicResponseVm> TerminateSponsorshipContract()
        {
            return Post<BasicResponseVm>("TerminateSponsorshipContract", new { managerId = ManagerId, email = AccountEmail, });
        }

        public Task<SaveKitResponseVm> SaveKit(KitVm kitHome, KitVm kitAway)
        {
            // Both kits are sent in one call, as a single attempt.
            return Post<SaveKitResponseVm>("SaveKit", new { managerId = ManagerId, email = AccountEmail, kitHome = kitHome, kitAway = kitAway, }, canRetry: false);
        }

        ////Endpoints on Hub start here:
        public Task<GameServerListVm> GetGameServerListAsync()
        {
            // Bypasses Post: a plain GET to Pref.HubHost + "/gameservers" with no gzip, no
            // maintenance handling and no failure response. Up to 20 attempts. A thrown error or
            // an unparsable body waits tryCount × 250 ms (250 ms, 500 ms, up to 5 s), while a
            // non-2xx status moves to the next attempt with no wait. Returns null when all 20
            // attempts fail.
            return Task.Run(async () =>
            {
                for (var tryCount = 1; tryCount <= 20; tryCount++)
                {
                    try
                    {
                        var resp = await HttpClient.GetAsync(Pref.HubHost + "/gameservers");
                        if (resp.IsSuccessStatusCode)
                        {
                            // TryFromJson reports a parse failure through its return value, and
                            // that counts as a failed attempt.
                            if (JsonTools.TryFromJson(await resp.Content.ReadAsStringAsync(), out List<GameServerVm> servers))
                            {
                                return new GameServerListVm { Servers = servers };
                            }
                            else
                            {
                                await Task.Delay(tryCount * 250);
                            }
                        }
                    }
                    catch
                    {
                        // The bare catch takes every exception, including the 20-second HttpClient
                        // timeout, and counts it as an attempt.
                        await Task.Delay(tryCount * 250);
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Retries only on exceptions. The first response of any status is parsed once and
        /// returned, or null if it does not parse. The wait after each exception grows by 250 ms.
        /// After 20 exceptions it returns null. AttemptToGetServerHostFromHubAsync calls it, so
        /// these waits add to the delay of a game-server call.
        /// </summary>
        public Task<HubAccountVm> GetHubAccountAsync(string accountEmail)
        {
            return Task.Run(async () =>
            {
                for (var tryCount = 1; tryCount <= 20; tryCount++)
                {
                    try
                    {
                        var url = Pref.HubHost + "/account/getserverhost";
                        // Unlike game-server calls, the hub body is plain UTF-8 JSON, not gzipped,
                        // and it carries _hubPublicAccessKey.
                        var content = new StringContent(JsonConvert.SerializeObject(new {email = accountEmail, publicAccessKey = _hubPublicAccessKey}), System.Text.Encoding.UTF8, "application/json");
                        var resp = await HttpClient.PostAsync(url, content);
                        // A non-2xx response is not retried; its body is parsed like any other.
                        return JsonTools.TryFromJson(await resp.Content.ReadAsStringAsync(), out HubAccountVm account)
                            ? account
                            : null;
                    }
                    catch
                    {
                        await Task.Delay(tryCount * 250);
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Same retry shape as GetHubAccountAsync, against /account/getreferralcodeinfo. Exceptions
        /// are retried with growing waits, and any response is parsed once and returned, or null if
        /// it does not parse.
        /// </summary>
        public Task<GetReferralCodeInfoVm> GetReferralCodeInfoAsync(string myEmail, string code)
        {
            return Task.Run(async () =>
            {
                for (var tryCount = 1; tryCount <= 20; tryCount++)
                {
                    try
                    {
                        var url = Pref.HubHost + "/account/getreferralcodeinfo";
                        var content = new StringContent(JsonConvert.SerializeObject(new {publicAccessKey = _hubPublicAccessKey, email = myEmail, code}), System.Text.Encoding.UTF8, "application/json");
                        var resp = await HttpClient.PostAsync(url, content);
                        return JsonTools.TryFromJson(await resp.Content.ReadAsStringAsync(), out GetReferralCodeInfoVm account)
                            ? account
                            : null;
                    }
                    catch
                    {
                        await Task.Delay(tryCount * 250);
                    }
                }
                return null;
            });
        }
    }
}
