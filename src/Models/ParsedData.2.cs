namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    /// <summary>
    /// Card fields read from a payment slip. Text fields are empty strings when a label is not
    /// found.
    /// </summary>
    internal class ParsedData {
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

        private ParsedData(
            double com, 
            string idEkv, 
            string idTerm, 
            string oper, 
            string epz, 
            string plat, 
            string avtor, 
            string rrn
            ) {
            Com = com;
            IdEkv = idEkv;
            IdTerm = idTerm;
            Oper = oper;
            Epz = epz;
            Plat = plat;
            Avtor = avtor;
            Rrn = rrn;
        }

        /// <summary>
        /// The only way to build an instance, so values cannot change after parsing.
        /// </summary>
        internal static ParsedData CreateNew(
            double com, 
            string idEkv, 
            string idTerm, 
            string oper, 
            string epz, 
            string plat, 
            string avtor, 
            string rrn
            ) =>
            new ParsedData(
                com, 
                idEkv, 
                idTerm, 
                oper, 
                epz, 
                plat, 
                avtor, 
                rrn
                );
    }
}
