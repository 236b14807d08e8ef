using System;

namespace DordaVio.Toolbox.Integration.Enumerations
{
    /// <summary>
    /// Indicates how the channels will appear (placement and caption modes).
    /// </summary>
    public enum HeaderModeType
    {
        /// <summary>
        /// A custom text that appears on the side or top of the channel.
        /// </summary>
        Text,
        
        /// <summary>
        /// The default mode. Channel displays its own name.
        /// </summary>
        ChannelName
    }

    /// <summary>
    /// The style to use for channels that are display as points.
    /// </summary>
    public enum TraceStyle
    {
        /// <summary>
        /// The channel is drawn with points, not joined.
        /// </summary>
        Points,
        
        /// <summary>
        /// The charts are connected by lines.
        /// </summary>
        Lines,
    }

    ///<summary>
    /// Defines how channels stack.
    ///</summary>
    public enum MarkerType
    {
        /// <summary>
        /// Segments Mode
        /// </summary>
        Segments,
        /// <summary>
        /// Markers mode
        /// </summary>
        Splits
    }

    ///<summary>
    /// Indicates filter criteria.
    ///</summary>
    public enum EventColorScheme
    {
        /// <summary>
        /// The event colour.
        /// </summary>
        EventColor,
        
        /// <summary>
        /// The event priority color.
        /// </summary>
        PriorityColor,
    }

    /// <summary>
    /// Appearance levels for a control.
    /// </summary>
    public enum Appearance
    {
        /// <summary>
        /// The control has no 3d shading.
        /// </summary>
        Flat,
        
        /// <summary>
        /// The control has 3d shading.
        /// </summary>
        ThreeD,
    }

    /// <summary>
    /// Border drawing levels for a control.
    /// Deterines how a channel's border will appear when it is empty.
    /// </summary>
    public enum BorderStyle
    {
        /// <summary>
        /// No border for the control.
        /// </summary>
        None,
        
        /// <summary>
        /// The control has a border style.
        /// </summary>
        Single,
    }

    /// <summary>
    /// Defines how much is charted for algorithms like Statistics or CursorValue.
    /// </summary>
    public enum TraceStatisticsType
    {
        /// <summary>
        /// Indicates that the whole event data will be used
        /// </summary>
        AllTraceStatistics,
        
        /// <summary>
        /// Indicates that only the visible data should be used
        /// </summary>
        ActiveTraceStatistics 
    }

    /// <summary>
    /// Definition of the EventPlacement type.
    /// </summary>
    public enum EventPlacement 
    {
        /// <summary>
        /// Indicates that the event lane is above the trace area.
        /// </summary>
        Top, 
        
        /// <summary>
        /// Indicates that event lane is below the trace area.
        /// </summary>
        Bottom
    }
    /// <summary>
    /// The conditional drawing mode for alarms
    /// </summary>
    public enum AlarmConditionsType
    {
        /// <summary>
        /// No conditions apply.
        /// </summary>
        NoConditions,
        
        /// <summary>
        /// Only conditions for active traces apply.
        /// </summary>
        ActiveTraceConditions,
        
        /// <summary>
        /// Conditions for all traces apply.
        /// </summary>
        AllTraceConditions,
    }

    /// <summary>
    /// Layout ordering modes.
    /// </summary>
    public enum LayoutOrderType
    {
        /// <summary>
        /// Indicates that the channels should appear side by side.
        /// </summary>
        Across,
        
        /// <summary>
        /// Indicates that the channels will appear above and below one another.
        /// </summary>
        Down
    }

    /// <summary>
    /// Determines whether the cursor's value should be displayed as binary, decimal or hexidecimal.
    /// </summary>
    public enum CursorValueBase
    {
        /// <summary>
        /// The cursor value will be in binary.
        /// </summary>
        Binary,
        
        /// <summary>
        /// The cursor value will be in decimal.
        /// </summary>
        Decimal,
        
        /// <summary>
        /// The cursor value will be in hex.
        /// </summary>
        Hexadecimal
    }

    /// <summary>
    /// The bit width when the cursor value is in integer mode.
    /// </summary>
    public enum CursorValueWidth
    {
        /// <summary>
        /// 8-bits.
        /// </summary>
        Width8Bits,
       
        /// <summary>
        /// 16-bits.
        /// </summary>
        Width16Bits,
        
        /// <summary>
        /// 32-bits.
        /// </summary>
        Width32Bits,
    }

    /// <summary>
    /// The positon of the caption for the bit channel display.
    /// </summary>
    public enum BitCaptionPositionType
    {
        /// <summary>
        /// The caption will appear over the bits.
        /// </summary>
        Inside,
        
        /// <summary>
        /// The caption will appear above the bits.
        /// </summary>
        Above,
        
        /// <summary>
        /// The caption will appear to the left of the bits.
        /// </summary>
        Left,

        /// <summary>
        /// The caption will appear to the right of the bits.
        /// </summary>
        Right,
        
        /// <summary>
        /// The caption will appear below the bits.
        /// </summary>
        Below
    }


}
