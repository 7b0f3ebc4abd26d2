namespace BRATEZA
{
    /// <summary>
    /// A symbol of a model instance's sync database whose data can change between solves: a parameter,
    /// or an attribute of a variable or equation taken from a data parameter.
    /// </summary>
    public class BRATEZAModifier
    {
        public BRATEZAModifier(BRATEZAParameter bratezaSym, BRATEZAModelInstance.SymbolUpdateType updType = BRATEZAModelInstance.SymbolUpdateType.Inherit)
        {
            BratezaSym = bratezaSym;
            UpdType = updType;
        }

        public BRATEZAModifier(BRATEZASymbol bratezaSym, UpdateAction updAction, BRATEZAParameter dataSym, BRATEZAModelInstance.SymbolUpdateType updType = BRATEZAModelInstance.SymbolUpdateType.Inherit)
        {
            BratezaSym = bratezaSym;
            UpdAction = updAction;
            DataSym = dataSym;
            UpdType = updType;
        }

        public BRATEZASymbol BratezaSym { get; private set; }

        /// <summary>
        /// Parameter holding the data of a variable or equation modifier; null for a parameter modifier.
        /// </summary>
        public BRATEZAParameter DataSym { get; private set; }

        public UpdateAction UpdAction { get; private set; }

        public BRATEZAModelInstance.SymbolUpdateType UpdType { get; private set; }
    }
}
