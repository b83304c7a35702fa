#pragma warning disable 1591

namespace VelbeRa.Fennofen.Android {
	// Aapt-generated file.
	// All changes will be lost the next time the project is built.
	public partial class Resource {
		public partial class Id {
			
			// aapt resource value: 0x7f080049
			public const int apigw_adapter_btn_add = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int apigw_adapter_btn_filter = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int apigw_adapter_btn_reset = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int apigw_adapter_btn_scan = 2131230796;
			
			// aapt resource value: 0x7f080127
			public const int ll_card_row1 = 2131231015;
			
			// aapt resource value: 0x7f080128
			public const int ll_card_row10 = 2131231016;
			
			// aapt resource value: 0x7f080129
			public const int ll_card_row2 = 2131231017;
			
			// aapt resource value: 0x7f08012a
			public const int ll_card_row3 = 2131231018;
			
			// aapt resource value: 0x7f08012b
			public const int ll_card_row4 = 2131231019;
			
			// aapt resource value: 0x7f08012c
			public const int ll_card_row5 = 2131231020;
			
			// aapt resource value: 0x7f08012d
			public const int ll_card_row6 = 2131231021;
			
			// aapt resource value: 0x7f08012e
			public const int ll_card_row7 = 2131231022;
			
			// aapt resource value: 0x7f08012f
			public const int ll_card_row8 = 2131231023;
			
			// aapt resource value: 0x7f080130
			public const int ll_card_row9 = 2131231024;
			
			// aapt resource value: 0x7f080131
			public const int ll_card_rows = 2131231025;
			
			// aapt resource value: 0x7f08016a
			public const int native_gv_et_search = 2131231082;
			
			// aapt resource value: 0x7f08016b
			public const int native_gv_ll_search_field = 2131231083;
			
			// aapt resource value: 0x7f08016c
			public const int native_gv_rv = 2131231084;
			
			// aapt resource value: 0x7f08016d
			public const int native_gv_srl_refresh = 2131231085;
			
			// aapt resource value: 0x7f08016e
			public const int native_gv_tv_add_item = 2131231086;
			
			// aapt resource value: 0x7f08016f
			public const int native_gv_tv_filter_badge = 2131231087;
			
			// aapt resource value: 0x7f080170
			public const int native_gv_tv_no_data = 2131231088;
			
			// aapt resource value: 0x7f080171
			public const int native_gv_tv_tab_name = 2131231089;
			
			// aapt resource value: 0x7f0801a3
			public const int palette = 2131231139;
			
			// aapt resource value: 0x7f0801c0
			public const int sliding_tabs = 2131231168;
			
			// aapt resource value: 0x7f080230
			public const int toolbar = 2131231280;
			
			// aapt resource value: 0x7f080275
			public const int tv_card_checkbox = 2131231349;
			
			// aapt resource value: 0x7f080277
			public const int tv_card_header = 2131231351;
			
			// aapt resource value: 0x7f080278
			public const int tv_card_label1 = 2131231352;
			
			// aapt resource value: 0x7f080279
			public const int tv_card_label10 = 2131231353;
			
			// aapt resource value: 0x7f08027a
			public const int tv_card_label2 = 2131231354;
			
			// aapt resource value: 0x7f08027b
			public const int tv_card_label3 = 2131231355;
			
			// aapt resource value: 0x7f08027c
			public const int tv_card_label4 = 2131231356;
			
			// aapt resource value: 0x7f08027d
			public const int tv_card_label5 = 2131231357;
			
			// aapt resource value: 0x7f08027e
			public const int tv_card_label6 = 2131231358;
			
			// aapt resource value: 0x7f08027f
			public const int tv_card_label7 = 2131231359;
			
			// aapt resource value: 0x7f080280
			public const int tv_card_label8 = 2131231360;
			
			// aapt resource value: 0x7f080281
			public const int tv_card_label9 = 2131231361;
			
			// aapt resource value: 0x7f080285
			public const int tv_card_value1 = 2131231365;
			
			// aapt resource value: 0x7f080286
			public const int tv_card_value10 = 2131231366;
			
			// aapt resource value: 0x7f080287
			public const int tv_card_value2 = 2131231367;
			
			// aapt resource value: 0x7f080288
			public const int tv_card_value3 = 2131231368;
			
			// aapt resource value: 0x7f080289
			public const int tv_card_value4 = 2131231369;
			
			// aapt resource value: 0x7f08028a
			public const int tv_card_value5 = 2131231370;
			
			// aapt resource value: 0x7f08028b
			public const int tv_card_value6 = 2131231371;
			
			// aapt resource value: 0x7f08028c
			public const int tv_card_value7 = 2131231372;
			
			// aapt resource value: 0x7f08028d
			public const int tv_card_value8 = 2131231373;
			
			// aapt resource value: 0x7f08028e
			public const int tv_card_value9 = 2131231374;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int Tabbar = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int Toolbar = 2131427329;
			
			// aapt resource value: 0x7f0b0030
			public const int gradient_control = 2131427376;
			
			// aapt resource value: 0x7f0b0035
			public const int native_gridview = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int native_gridview_card = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int native_gridview_search = 2131427383;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Styleable {
			
			/// <summary>
			/// The private constructor keeps this generated holder from being instantiated; it only
			/// carries constants.
			/// </summary>
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f110000
			public const int file_paths = 2131820544;
			
			// aapt resource value: 0x7f110001
			public const int image_share_filepaths = 2131820545;
			
			// aapt resource value: 0x7f110002
			public const int network_security_config = 2131820546;
			
			// aapt resource value: 0x7f110003
			public const int standalone_badge = 2131820547;
			
			// aapt resource value: 0x7f110004
			public const int standalone_badge_gravity_bottom_end = 2131820548;
			
			// aapt resource value: 0x7f110005
			public const int standalone_badge_gravity_bottom_start = 2131820549;
			
			// aapt resource value: 0x7f110006
			public const int standalone_badge_gravity_top_start = 2131820550;
			
			// aapt resource value: 0x7f110007
			public const int standalone_badge_offset = 2131820551;
			
			// aapt resource value: 0x7f110008
			public const int xamarin_essentials_fileprovider_file_paths = 2131820552;
			
			/// <summary>
			/// Runs once before any Xml constant is used, so resource IDs are refreshed at runtime
			/// before library code reads them.
			/// </summary>
			static Xml() {
				// Lets the runtime rewrite the generated ID values to match the packaged
				// resources.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
