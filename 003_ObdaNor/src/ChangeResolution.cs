/*
 * Groups six named Int32 constants in a class with no other members, so callers can use these
 * fixed values by name.
 */
using System;
using System.Windows.Forms;


namespace ObdaNor
{
    public class ChangeResolution
    {
        public const Int32 ENUM_CURRENT_SETTINGS = -1;
        public const Int32 CDS_UPDATEREGISTRY = 0x01;
        public const Int32 CDS_TEST = 0x02;
        public const Int32 DISP_CHANGE_SUCCESSFUL = 0;
        public const Int32 DISP_CHANGE_RESTART = 1;
        public const Int32 DISP_CHANGE_FAILED = -1;
    }
}
