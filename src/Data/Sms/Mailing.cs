/*
 * Represents one SMS mailing as returned by the service. fromJson parses it from a JSON object,
 * and the raw object is kept alongside. State turns the service's state key into a localized
 * label, and ToString gives a short log form such as [12] "Promo" RUNNING.
 */
using CalriTia.Properties;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;

namespace CalriTia.Data.Sms
{
    public class Mailing
    {
        public JObject Json { get; set; }
        public long Id { get; set; }

        public string StateKey { get; set; }
        public string Name { get; set; }
        public DateTime DateStart { get; set; }
        public string? Content { get; set; }

        public int ReceiversCount { get; set; }
        public int DeliveredCount { get; set; }


        /// <summary>
        /// Matched case-insensitively through ToUpper, so "running" and "RUNNING" give the same
        /// label; unknown keys are shown as they came.
        /// </summary>
        public string State
        {
            get
            {
                switch (StateKey.ToUpper())
                {
                    case "DRAFT":
                        return Resources.mailing_status_draft;
                    case "RUNNING":
                        return Resources.mailing_status_running;
                    case "FINISHED":
                        return Resources.mailing_status_finished;
                    case "STOPPED":
                        return Resources.mailing_status_stopped;
                    default:
                        return StateKey;
                }
            }
        }

        /// <summary>
        /// id, stateKey, name and startDate must be present and convertible; otherwise the
        /// exception is swallowed and null is returned, which callers skip. Content and the two
        /// counts are optional and fall back to null and 0, for example when data is absent.
        /// </summary>
        public static Mailing fromJson(JObject json)
        {
            try
            {
                return new Mailing
                {
                    Json = json,
                    Id = json["id"].Value<long>(),
                    StateKey = json["stateKey"].Value<string>(),
                    Name = json["name"].Value<string>(),
                    DateStart = json["startDate"].Value<DateTime>(),
                    Content = json.SelectToken("data.cascade[0].message.content")?.Value<string>(),
                    ReceiversCount = json.SelectToken("data.receiversCount")?.Value<int>() ?? 0,
                    DeliveredCount = json.SelectToken("data.totals[0].deliveredTotalCountInReport")?.Value<int>() ?? 0,
                };

            } catch {
            }

            return null;
        }

        public override string ToString()
        {
            return $"[{Id}] \"{Name}\" {StateKey}";
        }
    }
}
