namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// SECS-II item formats of the tool model. Names and numbers (E5 format codes) equal those of
    /// Torrozo.Semi.Common.SECsFormat, because callers both cast and Enum.Parse between the two.
    /// </summary>
    public enum SECSFormats
    {
        List = 0,
        Binary = 8,
        Boolean = 9,
        Ascii = 16,
        I8 = 24,
        I1 = 25,
        I2 = 26,
        I4 = 28,
        F8 = 32,
        F4 = 36,
        U8 = 40,
        U1 = 41,
        U2 = 42,
        U4 = 44
    }

    /// <summary>Any value other than Hsms selects RS232.</summary>
    public enum GemConnectionType { Hsms, Rs232 }

    public enum HsmsConnectionMode { Active, Passive }

    /// <summary>E30 TimeFormat: 0 gives a 12-byte clock, 1 a 16-byte clock.</summary>
    public enum TimeFormatType { yymmddhhmmss = 0, yyyymmddhhmmsscc = 1 }

    /// <summary>The names are the levels SECsTracer.Initialize knows.</summary>
    public enum LogLevelType { Error, Warning, Info, Verbose }

    /// <summary>Numbers match EquipmentController's private VariableType enum, which unboxes it.</summary>
    public enum SecsVariableType { StatusVariable = 0, EquipmentConstant = 1, DataVariable = 2 }

    /// <summary>E5 ALCD category (the low 7 bits; bit 8 marks the alarm set).</summary>
    public enum SECsAlarmCategory
    {
        NotUsed = 0,
        PersonalSafety = 1,
        EquipmentSafety = 2,
        ParameterControlWarning = 3,
        ParameterControlError = 4,
        IrrecoverableError = 5,
        EquipmentStatusWarning = 6,
        AttentionFlags = 7,
        DataIntegrity = 8
    }

    public enum WaferMapStandard { Stream12TypeI, Stream12TypeII, Stream12TypeIII }

    public enum WaferMapIDTYP { WaferID = 0, WaferCassetteID = 1, FilmFrameID = 2 }

    /// <summary>Degrees; NotUsed sends an empty U2.</summary>
    public enum WaferMapFNLOC { NotUsed = -1, d0 = 0, d90 = 90, d180 = 180, d270 = 270 }

    /// <summary>Degrees; NotUsed sends an empty U2.</summary>
    public enum WaferMapFFROT { NotUsed = -1, d0 = 0, d90 = 90, d180 = 180, d270 = 270 }

    public enum WaferMapFT { Row = 0, Array = 1, Coordinate = 2 }

    public enum WaferMapORLOC { CenterDie = 0, UpperRight = 1, UpperLeft = 2, LowerLeft = 3, LowerRight = 4 }

    public enum WaferMapPRAXI
    {
        RowTopIncreasing = 0,
        RowTopDecreasing = 1,
        RowBottomIncreasing = 2,
        RowBottomDecreasing = 3,
        ColumnLeftIncreasing = 4,
        ColumnLeftDecreasing = 5,
        ColumnRightIncreasing = 6,
        ColumnRightDecreasing = 7
    }
}
