/*
 * Holds the per-camera state for a map view: the map it belongs to by Guid, its location and
 * orientation, its icon size and the basic info it wraps. It also keeps references to the
 * CameraIcon, CircleSector and CameraNumber objects drawn for it, plus an IsCurrent flag. Every
 * member is a plain get/set over its field, so nothing is validated or kept in step between them.
 */
using System;
using System.Windows;

namespace EMapCamCoverage
{
    public class CameraEntity
    {
        private Guid mapUid;
        private double orientation;
        private CameraBasicInfo ci;
        private Point location;
        private CamIconSize camIconSize;

        private CameraIcon cameraIcon;

        private CircleSector circleSector;

        private CameraNumber cameraNumber;
        private bool isCurrent;

        public Guid MapUid
        {
            get { return mapUid; }
            set { mapUid = value; }
        }

        public double Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public CameraBasicInfo CameraBasicInfo
        {
            get { return ci; }
            set { ci = value; }
        }

        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public CamIconSize CamIconSize
        {
            get { return camIconSize; }
            set { camIconSize = value; }
        }

        public CameraIcon CameraIcon
        {
            get { return cameraIcon; }
            set { cameraIcon = value; }
        }

        public CircleSector CircleSector
        {
            get { return circleSector; }
            set { circleSector = value; }
        }

        public CameraNumber CameraNumber
        {
            get { return cameraNumber; }
            set { cameraNumber = value; }
        }

        public bool IsCurrent
        {
            get { return isCurrent; }
            set { isCurrent = value; }
        }

        public CameraEntity() { }

        public CameraEntity(CameraBasicInfo ci)
        {
            this.ci = ci;
        }

        /// <summary>
        /// Returns the wrapped info's Name; with the parameterless constructor and no
        /// CameraBasicInfo assigned, ci is null and this throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return ci.Name;
        }

    }
}
