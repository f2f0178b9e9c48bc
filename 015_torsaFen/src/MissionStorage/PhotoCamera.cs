/*
 * Holds the parameters of the payload flown on a survey and turns them into survey geometry.
 * Setting CameraPresetName copies focal length, sensor size, image size and optional values from
 * the named preset. GetGroundResolution then works out ground sample distance, image footprint,
 * field angles, trigger distance and line spacing for a given altitude. It uses either the photo
 * formulas or, for a lidar payload, a scan-width formula. GetSidelap and GetOverlap invert the
 * spacing and trigger formulas to recover the percentages.
 */
using torsaFen.SeldaTra;
using System;
using System.Security.Cryptography;

namespace torsaFen.MissionStorage
{
    [System.Serializable]
    public class PhotoCamera
    {
        private string _cameraPresetName = "";
        public string CameraPresetName
        {
            get { return _cameraPresetName; }
            set
            {
                // Acts only on a change, so setting the same name again does not reload the preset
                // or overwrite values edited since.
                if (!this.CameraPresetName.Equals(value))
                {
                    _cameraPresetName = value;
                    SeldaTra.CameraPresetData tempPreset = SeldaTra.CameraPreset.GetInstance().GetPresetByName(_cameraPresetName);
                    this.focalLength = tempPreset.FocusLength;
                    this.sensorWidth = tempPreset.SensorWidth;
                    this.sensorHeight = tempPreset.SensorHeight;
                    this.imageWidth = tempPreset.ImageWidth;
                    this.imageHeight = tempPreset.ImageHeight;
                    // NaN in the preset means not set, and the field keeps its current value; the
                    // same applies to MaxHeight.
                    if (!float.IsNaN(tempPreset.AlphaAngle)) this.alphaAngle = tempPreset.AlphaAngle;
                    if (!float.IsNaN(tempPreset.MaxHeight)) this.maxRecomendedHeight = tempPreset.MaxHeight;
                    // Parsed by enum name, for example "Lidar" gives Lidar; Enum.Parse throws for
                    // a name not in the enum, and an empty string falls back to PhotoCamera.
                    if (!string.IsNullOrEmpty(tempPreset.PayloadType)) this.payloadType = (PayloadType)System.Enum.Parse(typeof(PayloadType), tempPreset.PayloadType);
                    else this.payloadType = PayloadType.PhotoCamera;
                }
            }
        }

        /// <summary>
        /// Defaults used until a preset is chosen: millimetres for focal length and sensor size,
        /// pixels for image size.
        /// </summary>
        public float focalLength = 21;
        public float sensorWidth = 35.9f;
        public float sensorHeight = 24;
        public float imageWidth = 7360;
        public float imageHeight = 4912;
        public float maxRecomendedHeight = 100;

        /// <summary>
        /// For a lidar payload this is used as the half scan angle: at 60° and 100 m altitude the
        /// swath is 2 × tan 60° × 100 ≈ 346 m.
        /// </summary>
        public float alphaAngle = 60;

        public enum PayloadType { PhotoCamera = 1, Lidar = 2 };

        public PayloadType payloadType = PayloadType.PhotoCamera;

        /// <summary>
        /// Percentages; each one turns into a distance as (1 − percent/100) × footprint.
        /// </summary>
        public int Overlap = 70;

        public int Sidelap = 70;

        public GroundResolution GetGroundResolution(double altitude)
        {
            if (payloadType == PayloadType.Lidar)
            {
                return GetGroundResolutionLidar(alphaAngle, altitude);
            
            }
            return GetGroundResolution(sensorWidth, focalLength, imageWidth, imageHeight, altitude);
        }

        private GroundResolution GetGroundResolution(double senWidth, double focalLength, double imgWidth, double imgHeight, double altitude)
        {
            GroundResolution gr = new GroundResolution();
            // Worked with the defaults at 100 m: Pix is 35.9/7360×1000 ≈ 4.88, MP ≈ 36.15, and the
            // next line gives GSD = 35.9×100×1000/(21×7360) ≈ 23.23 mm/px.
            gr.Pix = senWidth / imgWidth * 1000;
            gr.MP = (imgWidth * imgHeight) / 1000000;//real resolution
            gr.GSD = (senWidth * altitude * 1000) / (focalLength * imgWidth);//mm/pix
            gr.GSD_CM = (senWidth * altitude * 100) / (focalLength * imgWidth);//cm/pix

            // Footprint in metres: 23.23 × 7360 / 1000 ≈ 170.95 m wide and 23.23 × 4912 / 1000 ≈
            // 114.09 m high.
            gr.GroundResWidth = (gr.GSD * imgWidth) / 1000;
            gr.GroundResHeight = (gr.GSD * imgHeight) / 1000;

            gr.FootprintSquareMeter = gr.GroundResWidth * gr.GroundResHeight;
            // asin(h/√(h²+alt²)) equals atan(h/alt), so this is the full angle across the
            // footprint: 2 × atan(85.47/100) ≈ 81°.
            gr.ImageAngleAlpha = 2 * Utilities.MathHelper.Degrees(Math.Asin(0.5 * gr.GroundResWidth / Math.Sqrt(0.5 * gr.GroundResWidth * (0.5 * gr.GroundResWidth) + (altitude) * (altitude))));
            gr.ImageAngleBeta = 2 * Utilities.MathHelper.Degrees(Math.Asin(0.5 * gr.GroundResHeight / Math.Sqrt(0.5 * gr.GroundResHeight * (0.5 * gr.GroundResHeight) + (altitude) * (altitude))));

            gr.SidelapDistance = Sidelap;
            gr.OverlapDistance = Overlap;

            // With 70 % on both: trigger 0.3 × 114.09 ≈ 34.2 m from the footprint height, spacing
            // 0.3 × 170.95 ≈ 51.3 m from the footprint width.
            gr.TriggerDistance = (1.0 - gr.OverlapDistance * 0.01) * gr.GroundResHeight;
            gr.Spacing = (1.0 - gr.SidelapDistance * 0.01) * gr.GroundResWidth;

            return gr;
        }

        public double GetSidelap(double spacing, double groundResWidth)
        {
            // Inverse of the spacing formula: spacing 51.29 m on a 170.95 m footprint gives 100 −
            // 30 = 70 %.
            return 100 - spacing / groundResWidth / 0.01;
        }

        public double GetOverlap(double trigDistance, double groundResHeight)
        {
            // Inverse of the trigger formula: trigger 34.23 m on a 114.09 m footprint gives 100 −
            // 30 = 70 %.
            return 100 - trigDistance / groundResHeight / 0.01;
        }

        private GroundResolution GetGroundResolutionLidar(double scanAngle, double altitude)
        {
            GroundResolution gr = new GroundResolution();

            gr.GroundResWidth = 2 * (Math.Tan(scanAngle * Utilities.MathHelper.deg2rad) * altitude);
            // A lidar line has no real along-track extent, so its height is set to 1 and the
            // footprint area equals the swath width.
            gr.GroundResHeight = 1;

            gr.FootprintSquareMeter = gr.GroundResWidth * gr.GroundResHeight;
            gr.ImageAngleAlpha = 2 * Utilities.MathHelper.Degrees(Math.Asin(0.5 * gr.GroundResWidth / Math.Sqrt(0.5 * gr.GroundResWidth * (0.5 * gr.GroundResWidth) + (altitude) * (altitude))));
            gr.ImageAngleBeta = 2 * Utilities.MathHelper.Degrees(Math.Asin(0.5 * gr.GroundResHeight / Math.Sqrt(0.5 * gr.GroundResHeight * (0.5 * gr.GroundResHeight) + (altitude) * (altitude))));

            gr.SidelapDistance = Sidelap;
            gr.OverlapDistance = Overlap;

            // Fixed value for lidar, independent of Overlap and altitude; only the line spacing
            // follows Sidelap.
            gr.TriggerDistance = 25;
            gr.Spacing = (1.0 - gr.SidelapDistance * 0.01) * gr.GroundResWidth;

            return gr;
        }
    }
}
