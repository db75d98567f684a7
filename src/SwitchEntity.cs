/*
 * Holds the state of one switch placed on a map as plain get/set properties over backing fields.
 * Nothing is validated and no change is announced, so callers must fill the values and keep them
 * consistent themselves.
 */
#region using
using System;
using System.Windows;
#endregion
namespace EMapCamCoverage
{
    public class SwitchEntity
    {
        private Guid mapUid;

        public Guid MapUid
        {
            get { return mapUid; }
            set { mapUid = value; }
        }
        /// <summary>
        /// A System.Windows.Point, so both coordinates are doubles and the default is the origin.
        /// </summary>
        private Point location;

        public Point Location
        {
            get { return location; }
            set { location = value; }
        }
        private SwitchIcon switchIcon;

        public SwitchIcon SwitchIcon
        {
            get { return switchIcon; }
            set { switchIcon = value; }
        }
        private SwitchNumber switchNumber;

        public SwitchNumber SwitchNumber
        {
            get { return switchNumber; }
            set { switchNumber = value; }
        }
        private bool isCurrent;

        public bool IsCurrent
        {
            get { return isCurrent; }
            set { isCurrent = value; }
        }

        /// <summary>
        /// The port count is kept as a string, not a number, so nothing here checks that it parses
        /// or is positive.
        /// </summary>
        private string portCount;
        public string PortCount
        {
            get { return portCount; }
            set { portCount = value; }
        }

        private bool isGigabit;

        public bool IsGigabit
        {
            get { return isGigabit; }
            set { isGigabit = value; }

        }

        private bool isPOE;

        public bool IsPOE
        {
            get { return isPOE; }
            set { isPOE = value; }

        }


        private string modelName;

        public string ModelName
        {
            get { return modelName; }
            set { modelName = value; }

        }

        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; }

        }





        /// <summary>
        /// Leaves every field at its default: an empty Guid, the origin point, null references and
        /// false flags.
        /// </summary>
        public SwitchEntity()
        {

        }

        /// <summary>
        /// Sets only the current flag; every other field keeps the same default as with the
        /// parameterless constructor.
        /// </summary>
        public SwitchEntity(bool current)
        {
            isCurrent = current;
        }
    }
}
