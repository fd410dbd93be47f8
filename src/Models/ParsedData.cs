namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    /// <summary>
    /// Immutable after creation and built only through CreateNew. Com is a number while the other
    /// fields are strings, so the check in PaymentCard covers only the seven strings and a zero Com
    /// still passes. Text fields are empty strings when a label is not found.
    /// </summary>
    internal class ParsedData
    {
        /// <summary>
        /// Commission has already been reduced to a number. A missing or unparsable value gives 0.
        /// </summary>
        internal double Com { get; private set; }

        public string IdEkv { get; private set; }

        public string IdTerm { get; private set; }

        public string Oper { get; private set; }

        public string Epz { get; private set; }

        public string Plat { get; private set; }

        public string Avtor { get; private set; }

        public string Rrn { get; private set; }

        private ParsedData(double com, string idEkv, string idTerm, string oper, string epz, string plat, string avtor, string rrn)
        {
            this.Com = com;
            this.IdEkv = idEkv;
            this.IdTerm = idTerm;
            this.Oper = oper;
            this.Epz = epz;
            this.Plat = plat;
            this.Avtor = avtor;
            this.Rrn = rrn;
        }

        internal static ParsedData CreateNew(double com, string idEkv, string idTerm, string oper, string epz, string plat, string avtor, string rrn)
            => new ParsedData(com, idEkv, idTerm, oper, epz, plat, avtor, rrn);
    }
}
