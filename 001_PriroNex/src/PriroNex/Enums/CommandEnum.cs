using System.Windows.Documents;

namespace PriroNex
{
    public enum CommandIndex
    {
        /// <summary>
        /// Hide
        /// </summary>
        SVUserControl_Hide,
        /// <summary>
        /// Show
        /// </summary>
        SVUserControl_Show,
        /// <summary>
        /// Refresh
        /// </summary>
        SVList_Refresh,
        /// <summary>
        /// Block Update
        /// </summary>
        SVList_BlockUpdate,
        /// <summary>
        /// Unblock Update
        /// </summary>
        SVList_UnblockUpdate,
        /// <summary>
        /// Plus
        /// </summary>
        SVCounter_Plus,
        /// <summary>
        /// Minus
        /// </summary>
        SVCounter_Minus,
        /// <summary>
        /// Insert Value
        /// </summary>
        SVCounter_InsertValue,
        /// <summary>
        /// Start Scroll
        /// </summary>
        SVScrollingControl_StartScroll,
        /// <summary>
        /// Stop Scroll
        /// </summary>
        SVScrollingControl_StopScroll,
        /// <summary>
        /// Start
        /// </summary>
        SVTimer_Start,
        /// <summary>
        /// Stop
        /// </summary>
        SVTimer_Stop,
        /// <summary>
        /// Reset
        /// </summary>
        SVTimer_Reset,
        /// <summary>
        /// Lap
        /// </summary>
        SVTimer_Split,
        /// <summary>
        /// Update
        /// </summary>
        SVRequestList_Update,
        /// <summary>
        /// Insert Number
        /// </summary>
        SVRequestList_InsertNumber,
        /// <summary>
        /// Block Update
        /// </summary>
        SVPanel_BlockUpdate,
        /// <summary>
        /// Unblock Update
        /// </summary>
        SVPanel_UnblockUpdate,
        /// <summary>
        /// Block Update
        /// </summary>
        SVDataControl_BlockUpdate,
        /// <summary>
        /// Unblock Update
        /// </summary>
        SVDataControl_UnblockUpdate,
        /// <summary>
        /// Clear
        /// </summary>
        SVListBase_Clear,
        /// <summary>
        /// Next Page
        /// </summary>
        SVListBase_NextPage,
        /// <summary>
        /// Insert Text
        /// </summary>
        SVText_InsertText,
        /// <summary>
        /// Activate
        /// </summary>
        SVUserControl_Activate,
        /// <summary>
        /// Deactivate
        /// </summary>
        SVUserControl_Deactivate,
        /// <summary>
        /// Start
        /// </summary>
        SVVideo_Start,
        /// <summary>
        /// Stop
        /// </summary>
        SVVideo_Stop,
        /// <summary>
        /// Refresh
        /// </summary>
        SVDatabase_Refresh,
        /// <summary>
        /// Set Rank Row
        /// </summary>
        SVDataControl_SetRankRow,
        /// <summary>
        /// Block Update
        /// </summary>
        SVDatabase_BlockUpdate,
        /// <summary>
        /// Unblock Update
        /// </summary>
        SVDatabase_UnblockUpdate,
        /// <summary>
        /// Plus
        /// </summary>
        SVPath_Plus,
        /// <summary>
        /// Minus
        /// </summary>
        SVPath_Minus,
        /// <summary>
        /// Reset
        /// </summary>
        SVPath_Reset,
        /// <summary>
        /// Refresh
        /// </summary>
        SVPath_Refresh,
        /// <summary>
        /// Block Update
        /// </summary>
        SVPath_BlockUpdate,
        /// <summary>
        /// Unblock Update
        /// </summary>
        SVPath_UnblockUpdate,
        /// <summary>
        /// Refresh
        /// </summary>
        SVPanel_Refresh,
        /// <summary>
        /// Insert Number
        /// </summary>
        SVDBPanel_InsertNumber,
        /// <summary>
        /// Start
        /// </summary>
        SVAudio_Start,
        /// <summary>
        /// Stop
        /// </summary>
        SVAudio_Stop,
        /// <summary>
        /// UsePrevious
        /// </summary>
        SVCounter_UsePreviousValue,
        /// <summary>
        /// UsePrevious
        /// </summary>
        SVRequestList_UsePreviousNumber,
        /// <summary>
        /// UsePrevious
        /// </summary>
        SVText_UsePreviousText,
        /// <summary>
        /// UsePrevious
        /// </summary>
        SVDBPanel_UsePreviousNumber,
        /// <summary>
        /// UsePrevious
        /// </summary>
        SVDataControl_UsePreviousRankRow,


        NewLineCommand = 65532,
        StopMacroCommand = 65533,
        StartMacroCommand = 65534,
        /// <summary>
        /// No additional Command
        /// </summary>
        NoCommand = 65535
    }
}
