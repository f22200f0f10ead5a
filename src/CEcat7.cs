/*
 * Loads a big-endian PET image file and turns it into three orthogonal grayscale slices for
 * display. FiRead parses the file in sequence: the main header, a 512-byte block, one image
 * header, then a 16-bit voxel volume. It swaps each multi-byte value with CMath.endian_swap and
 * then allocates the slice bitmaps and draws them. Each Refresh method cuts one plane out of
 * Voxel.Value, maps voxels to gray through inversion, gamma and a GrayMin/GrayMax window, and
 * copies a crop chosen by Origin and bmpScale into its zoom bitmap. RefreshAll stores a new point
 * of interest, recomputes and clamps Origin, and redraws all three views; position state is held
 * as fractions of each axis rather than voxel indices. FiRead must run before any Refresh call,
 * since it creates the volume, bitmaps and Graphics objects they use.
 */
using System;
using System.IO;
using System.Drawing;

namespace PET_Viewer
{
    /// <summary>
    /// Holds the parsed headers, the voxel volume, display settings and rendered bitmaps for one
    /// loaded image, all as public fields.
    /// </summary>
    public class CEcat7
    {
        // declare member variables
        public CMainHeader MainHeader;
        /// <summary>
        /// The 512 bytes after the main header, kept raw; FiRead never decodes them and reads the
        /// image header straight after them.
        /// </summary>
        public CDirectory Directory;
        /// <summary>
        /// Its x, y and z dimensions size Voxel.Value and all six bitmaps, and FiRead reads exactly
        /// that many voxels.
        /// </summary>
        public CImageHeader ImageHeader;
        /// <summary>
        /// Holds the volume; its array stays null until FiRead succeeds.
        /// </summary>
        public CVoxelValue Voxel;

        /// <summary>
        /// Point of interest as fractions of the x, y and z extents (index 0 is x, 1 is y, 2 is z),
        /// starting at the center and replaced by RefreshAll.
        /// </summary>
        public double[] POI;
        /// <summary>
        /// Top-left corner of the zoom window along x, y and z as fractions of each extent;
        /// RefreshAll keeps each entry within [0, 1 - bmpScale] when bmpScale is at most 1.
        /// </summary>
        public double[] Origin;
        public double[] SideSize = new double[3];

        /// <summary>
        /// When true, normalized values are flipped before gamma, so with the default window a zero
        /// voxel renders white and the largest value near black.
        /// </summary>
        public bool Inverse = true;
        public bool Crosshair = false;
        /// <summary>
        /// Size of the zoom crop as a fraction of each slice dimension: 1.0 shows the whole slice,
        /// 0.5 shows a half-width, half-height region stretched to twice its size.
        /// </summary>
        public double bmpScale;
        public double bmpZoom;

        /// <summary>
        /// Lower bound of the display window on the normalized, gamma-adjusted value; anything at
        /// or below it renders black.
        /// </summary>
        public double GrayMin;
        /// <summary>
        /// Upper bound of the window; anything at or above it renders white.
        /// </summary>
        public double GrayMax;
        /// <summary>
        /// Exponent passed to Math.Pow on values in [0,1]: 1 changes nothing, 0.5 turns 0.25 into
        /// 0.5 and so brightens mid-tones, values above 1 darken them.
        /// </summary>
        public double Gamma;

        /// <summary>
        /// Voxel index of the slice currently shown on each axis; FiRead sets them to the middle
        /// and each Refresh method rewrites its own from the fraction it receives.
        /// </summary>
        public int x_plane;
        public int y_plane;
        public int z_plane;

        /// <summary>
        /// Full-resolution slices with one pixel per voxel: coronal is x wide by z high, axial x by
        /// y, sagittal y by z.
        /// </summary>
        public Bitmap bmpCoronal;
        public Bitmap bmpAxial;
        public Bitmap bmpSagittal;

        /// <summary>
        /// Same size as the matching slices; each gets only the Origin/bmpScale crop, stretched
        /// over its whole area.
        /// </summary>
        public Bitmap bmpCoronalZoom;
        public Bitmap bmpAxialZoom;
        public Bitmap bmpSagittalZoom;

        /// <summary>
        /// Created once in FiRead and reused for every redraw of the matching zoom bitmap.
        /// </summary>
        public Graphics gbmpCoronalZoom;
        public Graphics gbmpAxialZoom;
        public Graphics gbmpSagittalZoom;

        // define structures
        public class CMainHeader
        {
            /// <summary>
            /// The read sequence in FiRead, not the order of these declarations, defines the
            /// on-disk layout; each char array is sized to the byte count FiRead reads into it.
            /// </summary>
            public char[] magic_number = new char[14];
            public char[] original_file_name = new char[32];
            public ushort sw_version;
            public ushort system_type;
            public ushort file_type;
            public char[] serial_number = new char[10];
            public Int32 scan_start_time;
            public char[] isotope_code = new char[8];
            public float isotope_halflife;
            public char[] radiopharmaceutical = new char[32];
            public float gantry_tilt;
            public float gantry_rotation;
            public float bed_elevation;
            public float intrinsic_tilt;
            public ushort wobble_speed;
            public ushort transm_source_type;
            public float distance_scanned;
            public float transaxial_fov;
            public ushort angular_compression;
            public ushort coin_samp_mode;
            public ushort axial_samp_mode;
            public float calibration_factor;
            public ushort calibration_units;
            public ushort calibration_units_label;
            public ushort compression_code;
            public char[] study_name = new char[12];
            public char[] patient_id = new char[16];
            public char[] patient_name = new char[32];
            public char patient_sex;
            public char patient_dexterity;
            public float patient_age;
            public float patient_height;
            public float patient_weight;
            public Int32 patient_birth_date;
            public char[] physician_name = new char[32];
            public char[] operator_name = new char[32];
            public char[] study_description = new char[32];
            public ushort acquisition_type;
            public ushort patient_orientation;
            public char[] facility_name = new char[20];
            public ushort num_planes;
            public ushort num_frames;
            public ushort num_gates;
            public ushort num_bed_pos;
            public float init_bed_position;
            public float[] bed_offset = new float[15];
            public float plane_separation;
            public ushort lwr_sctr_thres;
            public ushort lwr_true_thres;
            public ushort upr_true_thres;
            public char[] user_process_code = new char[10];
            public ushort acquisition_mode;
            public float bin_size;
            public float branching_fraction;
            public Int32 dose_start_time;
            public float dosage;
            public float well_counter_factor;
            public char[] data_units = new char[32];
            public ushort septa_state;
            /// <summary>
            /// Trailing padding, read only so the stream ends up at the start of the 512-byte
            /// block.
            /// </summary>
            public byte[] blank = new byte[12];
        }

        public class CDirectory
        {
            /// <summary>
            /// Raw copy of the block; none of its entries are decoded.
            /// </summary>
            public byte[] Block = new byte[512];
        }

        public class CImageHeader
        {
            /// <summary>
            /// FiRead reads voxels as 16-bit integers whatever value this field holds.
            /// </summary>
            public ushort data_type;
            public ushort num_dimensions;
            /// <summary>
            /// Voxel count along x; together with y_dimension and z_dimension it fixes the array
            /// shape and the expected amount of voxel data.
            /// </summary>
            public ushort x_dimension;
            public ushort y_dimension;
            public ushort z_dimension;
            /// <summary>
            /// Declared before x_offset, but FiRead fills x_offset, y_offset, z_offset in that
            /// order.
            /// </summary>
            public float z_offset;
            public float x_offset;
            public float y_offset;
            public float recon_zoom;
            public float scale_factor;
            public Int16 image_min;
            public Int16 image_max;
            public float x_pixel_size;
            public float y_pixel_size;
            public float z_pixel_size;
            public UInt32 frame_duration;
            public UInt32 frame_start_time;
            public ushort filter_code;
            public float x_resolution;
            public float y_resolution;
            public float z_resolution;
            public float num_r_elements;
            public float num_angles;
            public float z_rotation_angle;
            public float decay_corr_fctr;
            public UInt32 processing_code;
            public UInt32 gate_duration;
            public UInt32 r_wave_offset;
            public UInt32 num_accepted_beats;
            public float filter_cutoff_frequency;
            public float filter_resolution;
            public float filter_ramp_slope;
            public ushort filter_order;
            public float filter_scatter_fraction;
            public float filter_scatter_slope;
            public char[] annotation = new char[40];
            public float da_x_rotation_angle;
            public float da_y_rotation_angle;
            public float da_z_rotation_angle;
            public float da_x_translation;
            public float da_y_translation;
            public float da_z_translation;
            public float da_x_scale_factor;
            public float da_y_scale_factor;
            public float da_z_scale_factor;
            public float rfilter_cutoff;
            public float rfilter_resolution;
            public ushort rfilter_code;
            public ushort rfilter_order;
            public float zfilter_cutoff;
            public float zfilter_resolution;
            public ushort zfilter_code;
            public ushort zfilter_order;
            /// <summary>
            /// Trailing padding; reading it leaves the stream at the first voxel.
            /// </summary>
            public byte[] blank = new byte[290];
        }

        public class CVoxelValue
        {
            /// <summary>
            /// Indexed [x, y, z]; after FiRead every entry lies in 0..32767.
            /// </summary>
            public Int16[, ,] Value;
            /// <summary>
            /// Null until FiRead allocates the array from the image header dimensions.
            /// </summary>
            public CVoxelValue() { this.Value = null; }
        }

        // class constructor
        public CEcat7()
        {
            // Defaults give the full 0..1 gray window with gamma left unchanged.
            GrayMin = 0;
            GrayMax = 1;
            Gamma = 1;

            // Start the point of interest at the middle of each axis.
            POI = new double[3];
            POI[0] = 0.5;
            POI[1] = 0.5;
            POI[2] = 0.5;

            // Origin at zero together with bmpScale 1 makes the zoom crop the whole slice.
            Origin = new double[3];
            Origin[0] = 0;
            Origin[1] = 0;
            Origin[2] = 0;

            bmpScale = 1.0;

            // Header objects exist before any read, so FiRead can fill their preallocated arrays
            // in place; bitmaps and Graphics objects stay null until FiRead.
            MainHeader = new CMainHeader();
            Directory = new CDirectory();
            ImageHeader = new CImageHeader();
            Voxel = new CVoxelValue();
        }

        // read file
        public void FiRead(string FileName)
        {
            // Opens read-only; a missing file throws here before any field is changed.
            FileStream BinaryFileStream = File.Open(FileName, FileMode.Open, FileAccess.Read);
            // BinaryReader decodes numbers as little-endian, while this file stores them
            // big-endian, hence the endian_swap after every multi-byte read below.
            BinaryReader BinaryReadData = new BinaryReader(BinaryFileStream, System.Text.Encoding.GetEncoding(28591)); // Latin-1: a char a byte

            int i;
            int j;
            int k;

            // read Images Main header Information
            for (i = 0; i < 14; i++)
                MainHeader.magic_number[i] = BinaryReadData.ReadChar();
            for (i = 0; i < 32; i++)
                MainHeader.original_file_name[i] = BinaryReadData.ReadChar();
            // Read then swapped in place, e.g. bytes 00 07 come in as 0x0700 and become 7; every
            // numeric field below follows this pattern, and the sequence of reads must match the
            // file.
            MainHeader.sw_version = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.sw_version);
            MainHeader.system_type = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.system_type);
            MainHeader.file_type = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.file_type);
            for (i = 0; i < 10; i++)
                MainHeader.serial_number[i] = BinaryReadData.ReadChar();
            // The Int32 overload swaps via the raw bytes, so negative values come out correctly.
            MainHeader.scan_start_time = BinaryReadData.ReadInt32();
            CMath.endian_swap(ref MainHeader.scan_start_time);
            for (i = 0; i < 8; i++)
                MainHeader.isotope_code[i] = BinaryReadData.ReadChar();
            // The float overload swaps the bit pattern, not the number, so the value is exact.
            MainHeader.isotope_halflife = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.isotope_halflife);
            for (i = 0; i < 32; i++)
                MainHeader.radiopharmaceutical[i] = BinaryReadData.ReadChar();
            MainHeader.gantry_tilt = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.gantry_tilt);
            MainHeader.gantry_rotation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.gantry_rotation);
            MainHeader.bed_elevation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.bed_elevation);
            MainHeader.intrinsic_tilt = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.intrinsic_tilt);
            MainHeader.wobble_speed = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.wobble_speed);
            MainHeader.transm_source_type = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.transm_source_type);
            MainHeader.distance_scanned = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.distance_scanned);
            MainHeader.transaxial_fov = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.transaxial_fov);
            MainHeader.angular_compression = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.angular_compression);
            MainHeader.coin_samp_mode = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.coin_samp_mode);
            MainHeader.axial_samp_mode = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.axial_samp_mode);
            MainHeader.calibration_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.calibration_factor);
            MainHeader.calibration_units = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.calibration_units);
            MainHeader.calibration_units_label = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.calibration_units_label);
            MainHeader.compression_code = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.compression_code);
            for (i = 0; i < 12; i++)
                MainHeader.study_name[i] = BinaryReadData.ReadChar();
            for (i = 0; i < 16; i++)
                MainHeader.patient_id[i] = BinaryReadData.ReadChar();
            for (i = 0; i < 32; i++)
                MainHeader.patient_name[i] = BinaryReadData.ReadChar();
            // Single one-byte characters, so they need no swap.
            MainHeader.patient_sex = BinaryReadData.ReadChar();
            MainHeader.patient_dexterity = BinaryReadData.ReadChar();
            MainHeader.patient_age = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.patient_age);
            MainHeader.patient_height = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.patient_height);
            MainHeader.patient_weight = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.patient_weight);
            MainHeader.patient_birth_date = BinaryReadData.ReadInt32();
            CMath.endian_swap(ref MainHeader.patient_birth_date);
            for (i = 0; i < 32; i++)
                MainHeader.physician_name[i] = BinaryReadData.ReadChar();
            for (i = 0; i < 32; i++)
                MainHeader.operator_name[i] = BinaryReadData.ReadChar();
            for (i = 0; i < 32; i++)
                MainHeader.study_description[i] = BinaryReadData.ReadChar();
            MainHeader.acquisition_type = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.acquisition_type);
            MainHeader.patient_orientation = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.patient_orientation);
            for (i = 0; i < 20; i++)
                MainHeader.facility_name[i] = BinaryReadData.ReadChar();
            MainHeader.num_planes = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.num_planes);
            MainHeader.num_frames = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.num_frames);
            MainHeader.num_gates = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.num_gates);
            MainHeader.num_bed_pos = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.num_bed_pos);
            MainHeader.init_bed_position = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.init_bed_position);
            // Fifteen consecutive floats, each swapped on its own.
            for (i = 0; i < 15; i++)
            {
                MainHeader.bed_offset[i] = BinaryReadData.ReadSingle();
                CMath.endian_swap(ref MainHeader.bed_offset[i]);
            }
            MainHeader.plane_separation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.plane_separation);
            MainHeader.lwr_sctr_thres = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.lwr_sctr_thres);
            MainHeader.lwr_true_thres = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.lwr_true_thres);
            MainHeader.upr_true_thres = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.upr_true_thres);
            for (i = 0; i < 10; i++)
                MainHeader.user_process_code[i] = BinaryReadData.ReadChar();
            MainHeader.acquisition_mode = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.acquisition_mode);
            MainHeader.bin_size = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.bin_size);
            MainHeader.branching_fraction = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.branching_fraction);
            MainHeader.dose_start_time = BinaryReadData.ReadInt32();
            CMath.endian_swap(ref MainHeader.dose_start_time);
            MainHeader.dosage = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.dosage);
            MainHeader.well_counter_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref MainHeader.well_counter_factor);
            for (i = 0; i < 32; i++)
                MainHeader.data_units[i] = BinaryReadData.ReadChar();
            MainHeader.septa_state = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref MainHeader.septa_state);
            // Padding bytes need no swap.
            for (i = 0; i < 12; i++)
                MainHeader.blank[i] = BinaryReadData.ReadByte();

            // read directory
            for (i = 0; i < 512; i++)
                Directory.Block[i] = BinaryReadData.ReadByte();


            // read image header
            ImageHeader.data_type = BinaryReadData.ReadUInt16();
            // The image header is taken to start right after the 512-byte block; the block's
            // contents are not used to locate it.
            CMath.endian_swap(ref ImageHeader.data_type);
            ImageHeader.num_dimensions = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.num_dimensions);
            // These three dimensions drive the size check, the array allocation, the read loops
            // and the bitmap sizes below.
            ImageHeader.x_dimension = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.x_dimension);
            ImageHeader.y_dimension = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.y_dimension);
            ImageHeader.z_dimension = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.z_dimension);
            // Read as x, y, z, which differs from the field declaration order.
            ImageHeader.x_offset = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.x_offset);
            ImageHeader.y_offset = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.y_offset);
            ImageHeader.z_offset = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.z_offset);
            ImageHeader.recon_zoom = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.recon_zoom);
            ImageHeader.scale_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.scale_factor);
            // Signed 16-bit fields use the Int16 overload, which swaps via the raw bytes.
            ImageHeader.image_min = BinaryReadData.ReadInt16();
            CMath.endian_swap(ref ImageHeader.image_min);
            ImageHeader.image_max = BinaryReadData.ReadInt16();
            CMath.endian_swap(ref ImageHeader.image_max);
            ImageHeader.x_pixel_size = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.x_pixel_size);
            ImageHeader.y_pixel_size = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.y_pixel_size);
            ImageHeader.z_pixel_size = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.z_pixel_size);
            ImageHeader.frame_duration = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.frame_duration);
            ImageHeader.frame_start_time = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.frame_start_time);
            ImageHeader.filter_code = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.filter_code);
            ImageHeader.x_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.x_resolution);
            ImageHeader.y_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.y_resolution);
            ImageHeader.z_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.z_resolution);
            ImageHeader.num_r_elements = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.num_r_elements);
            ImageHeader.num_angles = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.num_angles);
            ImageHeader.z_rotation_angle = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.z_rotation_angle);
            ImageHeader.decay_corr_fctr = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.decay_corr_fctr);
            ImageHeader.processing_code = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.processing_code);
            ImageHeader.gate_duration = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.gate_duration);
            ImageHeader.r_wave_offset = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.r_wave_offset);
            ImageHeader.num_accepted_beats = BinaryReadData.ReadUInt32();
            CMath.endian_swap(ref ImageHeader.num_accepted_beats);
            ImageHeader.filter_cutoff_frequency = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.filter_cutoff_frequency);
            ImageHeader.filter_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.filter_resolution);
            ImageHeader.filter_ramp_slope = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.filter_ramp_slope);
            ImageHeader.filter_order = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.filter_order);
            ImageHeader.filter_scatter_fraction = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.filter_scatter_fraction);
            ImageHeader.filter_scatter_slope = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.filter_scatter_slope);
            // Forty one-byte characters, unswapped.
            for (i = 0; i < 40; i++)
                ImageHeader.annotation[i] = BinaryReadData.ReadChar();
            ImageHeader.da_x_rotation_angle = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_x_rotation_angle);
            ImageHeader.da_y_rotation_angle = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_y_rotation_angle);
            ImageHeader.da_z_rotation_angle = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_z_rotation_angle);
            ImageHeader.da_x_translation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_x_translation);
            ImageHeader.da_y_translation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_y_translation);
            ImageHeader.da_z_translation = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_z_translation);
            ImageHeader.da_x_scale_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_x_scale_factor);
            ImageHeader.da_y_scale_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_y_scale_factor);
            ImageHeader.da_z_scale_factor = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.da_z_scale_factor);
            ImageHeader.rfilter_cutoff = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.rfilter_cutoff);
            ImageHeader.rfilter_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.rfilter_resolution);
            ImageHeader.rfilter_code = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.rfilter_code);
            ImageHeader.rfilter_order = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.rfilter_order);
            ImageHeader.zfilter_cutoff = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.zfilter_cutoff);
            ImageHeader.zfilter_resolution = BinaryReadData.ReadSingle();
            CMath.endian_swap(ref ImageHeader.zfilter_resolution);
            ImageHeader.zfilter_code = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.zfilter_code);
            ImageHeader.zfilter_order = BinaryReadData.ReadUInt16();
            CMath.endian_swap(ref ImageHeader.zfilter_order);
            // Skips the trailing padding so the next read is the first voxel.
            for (i = 0; i < 290; i++)
                ImageHeader.blank[i] = BinaryReadData.ReadByte();

            // read image data
            long voxelBytes = (long)ImageHeader.x_dimension * ImageHeader.y_dimension * ImageHeader.z_dimension * sizeof(UInt16);
            // Checks that enough bytes remain before allocating; the long product cannot overflow,
            // e.g. 128 × 128 × 63 voxels × 2 bytes = 2,064,384 bytes must remain. On failure the
            // reader and stream are closed and EndOfStreamException is thrown, leaving Voxel.Value
            // as it was but the headers already holding the new file's values.
            if (voxelBytes > BinaryFileStream.Length - BinaryFileStream.Position)
            {
                BinaryReadData.Close();
                BinaryFileStream.Close();
                throw new EndOfStreamException("Image dimensions exceed the image data contained in the file.");
            }
            // Allocated only after the size check passes, so a short file never produces a
            // half-filled volume.
            Voxel.Value = new Int16[ImageHeader.x_dimension, ImageHeader.y_dimension, ImageHeader.z_dimension];

            // The file stores x fastest, then y, then z, so the loops must stay nested z, y, x to
            // place each value correctly.
            for (k = 0; k < ImageHeader.z_dimension; k++)
            {
                for (j = 0; j < ImageHeader.y_dimension; j++)
                {
                    for (i = 0; i < ImageHeader.x_dimension; i++)
                    {
                        // Read unsigned and swapped; values above 32767 (top bit set) are stored
                        // as 0, so the array holds only 0..32767 and the later divide by 32768
                        // always yields [0,1).
                        ushort ec = BinaryReadData.ReadUInt16();
                        CMath.endian_swap(ref ec);
                        if (ec > Int16.MaxValue) { Voxel.Value[i, j, k] = 0; } else { Voxel.Value[i, j, k] = (Int16)ec; }
                    }
                }
            }

            // close file
            BinaryReadData.Close();
            // The file is closed before any bitmap work, so a drawing failure cannot leave it
            // open.
            BinaryFileStream.Close();

            // Start each slice at the middle index; the right shift halves and rounds down, e.g.
            // 128 gives 64 and 63 gives 31.
            x_plane = ImageHeader.x_dimension >> 1;
            y_plane = ImageHeader.y_dimension >> 1;
            z_plane = ImageHeader.z_dimension >> 1;

            // One pixel per voxel in the plane each view shows.
            bmpCoronal = new Bitmap(ImageHeader.x_dimension, ImageHeader.z_dimension);
            bmpAxial = new Bitmap(ImageHeader.x_dimension, ImageHeader.y_dimension);
            bmpSagittal = new Bitmap(ImageHeader.y_dimension, ImageHeader.z_dimension);

            // The zoom targets match the slices in size, so bmpScale 1 and Origin zero copy a
            // slice unchanged.
            bmpCoronalZoom = new Bitmap(ImageHeader.x_dimension, ImageHeader.z_dimension);
            bmpAxialZoom = new Bitmap(ImageHeader.x_dimension, ImageHeader.y_dimension);
            bmpSagittalZoom = new Bitmap(ImageHeader.y_dimension, ImageHeader.z_dimension);

            // Graphics objects bind to their bitmaps here and are reused by every later Refresh.
            gbmpCoronalZoom = Graphics.FromImage(bmpCoronalZoom);
            gbmpAxialZoom = Graphics.FromImage(bmpAxialZoom);
            gbmpSagittalZoom = Graphics.FromImage(bmpSagittalZoom);

            // Turns each middle index back into a fraction, e.g. 64 / 128 = 0.5, which the Refresh
            // method multiplies by the dimension again to get 64; these divisors come from
            // CAdmin.Ecat7's header, which equals this one only when this object is CAdmin.Ecat7.
            RefreshCoronal((double)y_plane / (double)CAdmin.Ecat7.ImageHeader.y_dimension);
            RefreshAxial((double)z_plane / (double)CAdmin.Ecat7.ImageHeader.z_dimension);
            RefreshSagittal((double)x_plane / (double)CAdmin.Ecat7.ImageHeader.x_dimension);
        }

        /// <summary>
        /// Draws the x-z slice at y = POI_Y × y_dimension (truncated) into bmpCoronal, then copies
        /// the zoom crop into bmpCoronalZoom. POI_Y must lie in [0,1), because 1.0 would index
        /// y_dimension, one past the last plane.
        /// </summary>
        public void RefreshCoronal(double POI_Y)
        {
            // Truncates toward zero: with 128 planes, 0.5 gives 64 and 0.999 gives 127; the
            // dimension is read from CAdmin.Ecat7 while the loops use this instance's header.
            y_plane = (int)(POI_Y * CAdmin.Ecat7.ImageHeader.y_dimension);

            int x;
            int y = y_plane;
            int z;

            // Maps stored values 0..32767 onto [0, 0.99997].
            const double norm = (1.0 / 32768.0);
            double voxel;

            for (z = 0; z < ImageHeader.z_dimension; z++)
            {
                for (x = 0; x < ImageHeader.x_dimension; x++)
                {
                    voxel = norm * Voxel.Value[x, y, z];

                    // Inversion happens before gamma and windowing, so the window bounds apply to
                    // the inverted value.
                    if (Inverse == true) { voxel = 1.0 - voxel; }
                    // A value in [0,1] raised to a positive Gamma stays in [0,1].
                    voxel = Math.Pow(voxel, Gamma);
                    // Window: at or below GrayMin gives 0, at or above GrayMax gives 1, and values
                    // between are rescaled linearly, e.g. GrayMin 0.2, GrayMax 0.6 and voxel 0.4
                    // give (0.4 - 0.2) / 0.4 = 0.5.
                    if (voxel <= GrayMin) { voxel = 0; }
                    if (voxel >= GrayMax) { voxel = 1; }
                    if ((GrayMin < voxel) && (voxel < GrayMax)) { voxel = (voxel - GrayMin) / (GrayMax - GrayMin); }
                    // Scale to 0..255; the byte cast below truncates, so 0.5 gives 127.5 and then
                    // 127.
                    voxel = voxel * 255.0;

                    // Equal red, green and blue give gray; pixel column is x and row is z.
                    bmpCoronal.SetPixel(x, z, Color.FromArgb((byte)voxel, (byte)voxel, (byte)voxel));
                }
            }

            // Source crop in pixels: left = Origin[0] × width, top = Origin[2] × height, size =
            // bmpScale × each dimension, e.g. width 128, Origin[0] 0.25 and bmpScale 0.5 give left
            // 32 and width 64.
            Rectangle src = new Rectangle((int)(Origin[0] * bmpCoronal.Width),
                (int)(Origin[2] * bmpCoronal.Height),
                (int)(bmpScale * bmpCoronal.Width),
                (int)(bmpScale * bmpCoronal.Height));
            // The destination is the whole zoom bitmap, so a crop of half the width is drawn twice
            // as large.
            Rectangle dst = new Rectangle(0, 0, bmpCoronalZoom.Width, bmpCoronalZoom.Height);
            // Stretches the pixel crop over the destination; the earlier contents of the zoom
            // bitmap are drawn over.
            gbmpCoronalZoom.DrawImage(bmpCoronal, dst, src, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Same gray mapping as RefreshCoronal, for the x-y slice at z = POI_Z × z_dimension; POI_Z
        /// must lie in [0,1).
        /// </summary>
        public void RefreshAxial(double POI_Z)
        {
            // The plane index again uses CAdmin.Ecat7's z_dimension.
            z_plane = (int)(POI_Z * CAdmin.Ecat7.ImageHeader.z_dimension);

            int x;
            int y;
            int z = z_plane;

            const double norm = (1.0 / 32768.0);
            double voxel;

            for (y = 0; y < ImageHeader.y_dimension; y++)
            {
                for (x = 0; x < ImageHeader.x_dimension; x++)
                {
                    // Same normalization, inversion, gamma and window as the coronal view.
                    voxel = norm * Voxel.Value[x, y, z];

                    if (Inverse == true) { voxel = 1.0 - voxel; }
                    voxel = Math.Pow(voxel, Gamma);
                    if (voxel <= GrayMin) { voxel = 0; }
                    if (voxel >= GrayMax) { voxel = 1; }
                    if ((GrayMin < voxel) && (voxel < GrayMax)) { voxel = (voxel - GrayMin) / (GrayMax - GrayMin); }
                    voxel = voxel * 255.0;

                    // Pixel column is x and row is y.
                    bmpAxial.SetPixel(x, y, Color.FromArgb((byte)voxel, (byte)voxel, (byte)voxel));
                }
            }

            // The crop uses Origin[0] across and Origin[1] down, the two axes this slice shows.
            Rectangle src = new Rectangle((int)(Origin[0] * bmpAxial.Width),
                (int)(Origin[1] * bmpAxial.Height),
                (int)(bmpScale * bmpAxial.Width),
                (int)(bmpScale * bmpAxial.Height));
            Rectangle dst = new Rectangle(0, 0, bmpAxialZoom.Width, bmpAxialZoom.Height);
            gbmpAxialZoom.DrawImage(bmpAxial, dst, src, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Same gray mapping for the y-z slice at x = POI_X × x_dimension; POI_X must lie in [0,1).
        /// </summary>
        public void RefreshSagittal(double POI_X)
        {
            // The plane index uses CAdmin.Ecat7's x_dimension.
            x_plane = (int)(POI_X * CAdmin.Ecat7.ImageHeader.x_dimension);

            int x = x_plane;
            int y;
            int z;

            const double norm = (1.0 / 32768.0);
            double voxel;

            for (z = 0; z < ImageHeader.z_dimension; z++)
            {
                for (y = 0; y < ImageHeader.y_dimension; y++)
                {
                    // Same normalization, inversion, gamma and window as the other views.
                    voxel = norm * Voxel.Value[x, y, z];

                    if (Inverse == true) { voxel = 1.0 - voxel; }
                    voxel = Math.Pow(voxel, Gamma);
                    if (voxel <= GrayMin) { voxel = 0; }
                    if (voxel >= GrayMax) { voxel = 1; }
                    if ((GrayMin < voxel) && (voxel < GrayMax)) { voxel = (voxel - GrayMin) / (GrayMax - GrayMin); }
                    voxel = voxel * 255.0;

                    // Pixel column is y and row is z, matching the bitmap's y by z size.
                    bmpSagittal.SetPixel(y, z, Color.FromArgb((byte)voxel, (byte)voxel, (byte)voxel));
                }
            }

            // The crop uses Origin[1] across and Origin[2] down, the axes shown in this slice.
            Rectangle src = new Rectangle((int)(Origin[1] * bmpSagittal.Width),
                (int)(Origin[2] * bmpSagittal.Height),
                (int)(bmpScale * bmpSagittal.Width),
                (int)(bmpScale * bmpSagittal.Height));
            Rectangle dst = new Rectangle(0, 0, bmpSagittalZoom.Width, bmpSagittalZoom.Height);
            gbmpSagittalZoom.DrawImage(bmpSagittal, dst, src, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Stores a new point of interest as fractions that must each lie in [0,1), centers a
        /// bmpScale-sized crop on it along each axis, keeps the crop inside the volume and redraws
        /// all three views.
        /// </summary>
        public void RefreshAll(double x, double y, double z)
        {
            POI[0] = x;
            POI[1] = y;
            POI[2] = z;

            // Center the crop: POI 0.5 with bmpScale 0.5 gives Origin 0.25, a window from 0.25 to
            // 0.75.
            Origin[0] = POI[0] - 0.5 * bmpScale;
            Origin[1] = POI[1] - 0.5 * bmpScale;
            Origin[2] = POI[2] - 0.5 * bmpScale;

            // Clamp at the low edge, e.g. POI 0.1 with bmpScale 0.5 gives -0.15, which is raised
            // to 0.
            if (Origin[0] < 0) Origin[0] = 0;
            if (Origin[1] < 0) Origin[1] = 0;
            if (Origin[2] < 0) Origin[2] = 0;

            // Clamp at the high edge: POI 0.9 gives 0.65, and 0.65 + 0.5 > 1, so Origin becomes
            // 0.5.
            if (Origin[0] + bmpScale > 1.0) Origin[0] = 1.0 - bmpScale;
            if (Origin[1] + bmpScale > 1.0) Origin[1] = 1.0 - bmpScale;
            if (Origin[2] + bmpScale > 1.0) Origin[2] = 1.0 - bmpScale;

            // Each view is passed the coordinate along its own normal: coronal y, axial z,
            // sagittal x.
            RefreshCoronal(POI[1]);
            RefreshAxial(POI[2]);
            RefreshSagittal(POI[0]);

            RefreshCurve();

        }

        public void RefreshCurve()
        {
        }
    }
}
