using Newtonsoft.Json.Linq;

namespace CalriTia.Domain
{
    /// <summary>
    /// A staff record of /hr/getworkers or /hr/getworker. Dict keeps the record as the server sent
    /// it, so /hr/editworker can post it back with only the edited keys changed.
    /// </summary>
    public class Worker
    {
        public Worker(JToken json)
        {
            Dict = json?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();

            Id = Utils.GetInt(json, "id");
            Inn = Utils.GetString(json, "inn");
            Lastname = Utils.GetString(json, "lastname");
            Name = Utils.GetString(json, "name");
            Parentname = Utils.GetString(json, "parentname");
            Birthday = Utils.GetDate(json, "birthday");
            PassportNum = Utils.GetString(json, "passport_num");
            PassportDt = Utils.GetDate(json, "passport_date");
            PassportFrom = Utils.GetString(json, "passport_from");
            State = Utils.GetString(json, "addr_state");
            Settlement = Utils.GetString(json, "addr_settlement") ?? string.Empty;
            Street = Utils.GetString(json, "addr_street");
            House = Utils.GetString(json, "addr_house");
            ActivityType = Utils.GetString(json, "activity_type");
            Phone = Utils.GetString(json, "phone");
            Card = Utils.GetString(json, "card");
            IsDocDeclaration = Utils.GetBool(json, "is_doc_declaration");
            IsDocMedic = Utils.GetBool(json, "is_doc_medic");
            IsSms = Utils.GetBool(json, "is_sms");
            IsPayByCard = Utils.GetBool(json, "pay_by_card");
            InBlackList = Utils.GetBool(json, "in_black_list");
            IsChecked = Utils.GetBool(json, "is_checked");
            IsCardWarning = Utils.GetBool(json, "is_card_warning");
        }

        public Dictionary<string, object> Dict { get; }

        public int Id { get; }
        public string Inn { get; }
        public string Lastname { get; }
        public string Name { get; }
        public string Parentname { get; }
        public DateTime? Birthday { get; }
        public string PassportNum { get; }
        public DateTime? PassportDt { get; }
        public string PassportFrom { get; }
        public string State { get; }
        public string Settlement { get; }
        public string Street { get; }
        public string House { get; }
        public string ActivityType { get; }
        public string Phone { get; }
        public string Card { get; }
        public bool IsDocDeclaration { get; }
        public bool IsDocMedic { get; }
        public bool IsSms { get; set; }
        public bool IsPayByCard { get; }
        public bool InBlackList { get; }
        public bool IsChecked { get; }
        public bool IsCardWarning { get; }
        public bool IsFull { get; set; }

        /// <summary>
        /// An actual worker is one who holds a card (the mailing screen counts them per settlement).
        /// </summary>
        public bool IsActual => !string.IsNullOrEmpty(Card);

        public string Fio => string.Join(" ", new[] { Lastname, Name, Parentname }.Where(s => !string.IsNullOrEmpty(s)));

        public string Address => string.Join(", ", new[] { State, Settlement, Street, House }.Where(s => !string.IsNullOrEmpty(s)));

        /// <summary>
        /// The INN for display, or a dash when there is none; ViewPersonSearch copies it into its row.
        /// </summary>
        public string InnTitle => string.IsNullOrEmpty(Inn) ? "-" : Inn;
    }
}
