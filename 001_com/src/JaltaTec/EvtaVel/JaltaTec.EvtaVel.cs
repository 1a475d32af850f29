/*
 * Turns device and channel error conditions into event data and an exception. DeviceEventArgs
 * records a category and either an integer code or a message text, plus a creation time. Its
 * Message property picks text first by category, then by code, building most texts from
 * ResourceStrings2.Lookup pieces: often a prefix, the code formatted with the format string from
 * Lookup(14430), and a suffix. Only the internal constructors set the fields and only getters read
 * them, so an instance does not change after creation. ChannelException wraps a ChannelEventArgs,
 * takes its Message as the exception text and copies its category and code into fields that its
 * properties return.
 */
using System;
namespace JaltaTec.EvtaVel
{
	/// <summary>Defines the EvtaVel device event arguments</summary>
	// Input parameters: none
	// Output parameters: none

	public class DeviceEventArgs : EventArgs
	{
		/// <summary>Device event category</summary>
		private Categories category;
		/// <summary>Device event error code</summary>
		private int code;
		/// <summary>Message text</summary>
		private string strMessage;
		/// <summary>Time the event was created</summary>
		private DateTime timestamp;

		/// <summary>EvtaVel data structure that holds device event category information. Used by asCommDevice object.</summary>
		public enum Categories
		{
			///<summary>EvtaVel EvtaVel System Error - see Message for Error Text.</summary>
			SYSTEM = 0,
			///<summary>EvtaVel General Error Category</summary>
			GENERAL = 1,
			///<summary>EvtaVel Allen-Bradley ControLogix Protocol - see Allen-Bradley Error Code doc for more details.</summary>
			AB_CIP = 2,
			///<summary>EvtaVel Ethernet/IP Protocol - see EIP Status doc for more details.</summary>
			EIP = 3,
			///<summary>EvtaVel Allen-Bradley PLC5/Micrologix Protocol - see Allen-Bradley Error Code doc for more details.</summary>
			AB_PCCC = 4,
			/// <summary>
			/// Has no case of its own in Message, so an instance with this category falls through
			/// to the default branch there and returns the stored message field.
			/// </summary>
			AB_CSP = 5,
			///<summary>Modbus Error Category</summary>
			MODBUS = 6,
			/// <summary>GE_SRTP Error Category</summary>
			GE_SRTP = 7,
			/// <summary>Siemens S7 Error Category</summary>
			SI_S7 = 8
		}

		/// <summary>EvtaVel data structure that holds device event error code information. Used by asCommDevice object.</summary>
		public enum ErrorCodes
		{
			///<summary>Error occurred while reading one or more items.</summary>        
			ERROR_READ_ONE_OR_MORE_ITEMS = 0,
			///<summary>Error occured while writing one or more items.</summary>
			ERROR_WRITE_ONE_OR_MORE_ITEMS = 1,
			///<summary>Attempt to add a duplicate Label to the EvtaVel system. This condition is treated as a warning.</summary>
			ERROR_DUPLICATE_LABEL = 2,
			///<summary>Error occurred decoding the routepath</summary>
			ERROR_INVALID_ROUTEPATH_FORMAT = 3,
			///<summary>Same code as ERROR_READ_ONE_OR_MORE_ITEMS, under the name Item.Read tests.</summary>
			NONE = ERROR_READ_ONE_OR_MORE_ITEMS
		}

		/// <summary>Context constructor</summary>
		/// <param name="cat">Category Enumeration</param>
		/// <param name="code">Error code</param>
		/// <remarks>Creates a class instance from a category and specific error code.</remarks>
		internal DeviceEventArgs(Categories cat, int code)
		{
			// Only the category and code are set here; strMessage stays null, so the SYSTEM and
			// default branches of Message would see no text for an instance built this way.
			this.code = code;
			this.category = cat;
			// DateTime.Now gives local time. It is taken once, at construction, so Timestamp
			// reports when the event object was created, not when Message is read.
			this.timestamp = System.DateTime.Now;
		}

		/// <summary>Context constructor</summary>
		/// <param name="ecode">EvtaVel Error Code Enumeration</param>   
		/// <remarks>Creates a class instance from an error code enumeration.</remarks>
		internal DeviceEventArgs(ErrorCodes ecode)
		{
			// The enum value is stored as its underlying int, so Message compares it against the
			// same ErrorCodes members cast to int. NONE has the value 0, so an instance built from
			// NONE reports the same text as ERROR_READ_ONE_OR_MORE_ITEMS.
			this.code = (int)ecode;
			// Every instance built from an ErrorCodes value is placed in the GENERAL category,
			// which is the only branch of Message that interprets codes as ErrorCodes.
			this.category = Categories.GENERAL;
			this.timestamp = System.DateTime.Now;
		}

		/// <summary>Context constructor</summary>
		/// <param name="message">Message text</param>
		/// <remarks>Creates a class instance from message.</remarks>
		internal DeviceEventArgs(string message)
		{
			// This is the only constructor that sets strMessage, and it pairs it with SYSTEM. code
			// keeps its default of 0, which the SYSTEM branch of Message does not read.
			this.category = Categories.SYSTEM;
			this.strMessage = message;
			this.timestamp = System.DateTime.Now;
		}

		/// <summary>Category</summary>
		/// <value>asCommDevice event category.</value>
		/// <remarks>The category indicates whether this is a specific device error or a general error condition.</remarks>
		public Categories Category
		{
			get
			{
				return this.category;
			}
		}

		/// <summary>Error Code</summary>
		/// <value>Device error code</value>
		/// <remarks>Error Code to correspond to an error condition. The error code is based on the category.</remarks>
		public int ErrorCode
		{
			get
			{
				return this.code;
			}
		}

		/// <summary>message string</summary>
		/// <value>Descriptive message string</value>
		/// <remarks>Message string description for the the error conidition that occurred.</remarks>
		public string Message
		{
			get
			{
				// The category selects how code is read. Some branches use the whole int, AB_CIP
				// falls back to its low byte, and GE_SRTP splits it into a type byte and a low
				// byte. Every branch ends in a return, so no case falls through into the next.
				switch (this.category)
				{

					case Categories.SYSTEM:
						{
							// C# string concatenation treats a null operand as empty, so an
							// instance whose strMessage is null gets just the looked-up prefix
							// here.
							return ResourceStrings2.Lookup(15216) + this.strMessage;
						}

					case Categories.GENERAL:
						{
							// Codes 0 to 3 match the four named ErrorCodes members. Any other
							// value, such as a raw int passed to the category constructor with
							// GENERAL, gets the generic text from Lookup(14551).
							switch (this.code)
							{
								case (int)ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS:
									return ResourceStrings2.Lookup(15056);
								case (int)ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS:
									return ResourceStrings2.Lookup(14816);
								case (int)ErrorCodes.ERROR_DUPLICATE_LABEL:
									return ResourceStrings2.Lookup(14756);
								case (int)ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT:
									return ResourceStrings2.Lookup(14701);
							}
							return ResourceStrings2.Lookup(14551);
						}

					case Categories.EIP:
						{
							// Every EIP message has the same three-part shape: the prefix from
							// Lookup(14408), the whole code formatted with the Lookup(14430)
							// format string, and a suffix chosen by code. Only the suffix differs
							// between cases.
							switch (this.code)
							{
								case 1:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(14419);
								case 2:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(16323);
								case 3:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(16314);
								case 100:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(16073);
								case 101:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(16045);
								case 105:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15929);
								// Any EIP code other than 1, 2, 3, 100, 101 and 105 gets the
								// Lookup(15718) suffix, the same suffix the AB_PCCC default uses.
								default:
									return ResourceStrings2.Lookup(14408) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15718);
							}
						}

					case Categories.AB_CIP:
						{
							// The cases fall into three groups. The first group, from 16777473
							// through 65796, builds prefix, formatted code and suffix. The second,
							// from 261 through 554959359, returns one looked-up text with no code
							// in it. Any other code is decoded by its low byte in the default
							// branch.
							switch (this.code)
							{
								case 16777473:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15581);
								case 16974081:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15605);
								case 17170689:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15527);
								case 17236225:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15454);
								case 17301761:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15419);
								case 17367297:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(13294);
								case 17826049:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(13212);
								case 17891585:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(13444);
								case 18088193:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(11113);
								case 18153729:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(12242);
								case 18219265:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(5557);
								case 18350337:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(5227);
								case 18481409:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(3059);
								case 33751297:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(387);
								case 33816833:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(43);
								case 33882369:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(1859);
								case 33947905:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(1232);
								case 50397441:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(1058);
								case 50462977:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(31740);
								case 50528513:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(31496);
								case 50659585:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(21952);
								case 51446017:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(21565);
								case 51511553:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(19285);
								case 51708161:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(19206);
								case 51839233:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(18900);
								case 260:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(18846);
								case 65796:
									return ResourceStrings2.Lookup(15676) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(18712);
								// From this case to the default, each match returns a single
								// looked-up string, so these messages do not include the numeric
								// code.
								case 261:
									return ResourceStrings2.Lookup(18575);
								case 65797:
									return ResourceStrings2.Lookup(20364);
								case 287:
									return ResourceStrings2.Lookup(20268);
								case 536936959:
									return ResourceStrings2.Lookup(20111);
								case 537002495:
									return ResourceStrings2.Lookup(20152);
								case 538444287:
									return ResourceStrings2.Lookup(20075);
								case 538640895:
									return ResourceStrings2.Lookup(19984);
								case 538706431:
									return ResourceStrings2.Lookup(19882);
								case 553648639:
									return ResourceStrings2.Lookup(19780);
								case 553714175:
									return ResourceStrings2.Lookup(19829);
								case 553779711:
									return ResourceStrings2.Lookup(19773);
								case 553845247:
									return ResourceStrings2.Lookup(19691);
								case 553910783:
									return ResourceStrings2.Lookup(19611);
								case 553976319:
									return ResourceStrings2.Lookup(19533);
								case 554041855:
									return ResourceStrings2.Lookup(19482);
								case 554107391:
									return ResourceStrings2.Lookup(17095);
								case 554172927:
									return ResourceStrings2.Lookup(17029);
								case 554238463:
									return ResourceStrings2.Lookup(17023);
								case 554303999:
									return ResourceStrings2.Lookup(16841);
								case 554369535:
									return ResourceStrings2.Lookup(16888);
								case 554566143:
									return ResourceStrings2.Lookup(16813);
								case 554631679:
									return ResourceStrings2.Lookup(16710);
								case 554697215:
									return ResourceStrings2.Lookup(16759);
								case 554762751:
									return ResourceStrings2.Lookup(16592);
								case 554828287:
									return ResourceStrings2.Lookup(48287);
								case 554893823:
									return ResourceStrings2.Lookup(48246);
								case 554959359:
									return ResourceStrings2.Lookup(48190);
								default:
									{
										// Only the lowest eight bits are kept. For example, a code
										// of 772 (0x0304) is not listed above, so bStatus becomes
										// 4. A code of 511 (0x01FF) gives 255. Unlike the cases
										// above, the message shows bStatus formatted, not the
										// whole code.
										byte bStatus = (byte)(this.code & 0xFF);
										// Status bytes 1 through 41 each have a listed suffix. 35,
										// 36 and the 42 to 207 range share the Lookup(98270)
										// suffix. Every other byte value takes the Lookup(94698)
										// suffix.
										switch (bStatus)
										{
											case 1:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(45472);
											case 2:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(41491);
											case 3:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(42585);
											case 4:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(42549);
											case 5:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(33227);
											case 6:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(64361);
											case 7:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(64085);
											case 8:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(64022);
											case 9:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(63893);
											case 10:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(63706);
											case 11:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(65427);
											case 12:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(65299);
											case 13:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(65167);
											case 14:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(61847);
											case 15:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(58794);
											case 16:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(53592);
											case 17:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(53461);
											case 18:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(53276);
											case 19:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(55153);
											case 20:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(77292);
											case 21:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(77121);
											case 22:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(77081);
											case 23:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(76815);
											case 24:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(72003);
											case 25:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(70926);
											case 26:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(66186);
											case 27:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(65920);
											case 28:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(65763);
											case 29:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(67503);
											case 30:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(67149);
											case 31:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(67037);
											case 32:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(97060);
											case 33:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(96712);
											case 34:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(96462);
											case 35:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(98270);
											case 36:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(98270);
											case 37:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(98091);
											case 38:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(97808);
											case 39:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(97560);
											case 40:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(97353);
											case 41:
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(95154);
											default:
												// The inclusive range 42 to 207 shares one suffix. A
												// status of 0, or any value from 208 to 255, skips
												// it and reaches the final return. For example,
												// 0x01FF gives 255, which lands there.
												if (bStatus >= 42 && bStatus <= 207)
												{
													return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(98270);
												}
												// This last fallback takes status bytes that match
												// no case and fall outside 42 to 207, so the AB_CIP
												// branch returns text for every possible byte.
												return ResourceStrings2.Lookup(46062) + bStatus.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(94698);
										}
									}
							}

						}

					case Categories.AB_PCCC:
						// The whole code is matched. Single-digit codes 0x01 to 0x08, multiples of
						// 0x10 up to 0xe0, and 0xf001 to 0xf01f each return one looked-up text
						// with no number in it. A few pairs share a text: 0xa0 with 0xc0, 0xd0
						// with 0xe0, and 0xf01c with 0xf01d.
						switch (this.code)
						{
							case 0x01:
								return ResourceStrings2.Lookup(94369);
							case 0x02:
								return ResourceStrings2.Lookup(94230);
							case 0x03:
								return ResourceStrings2.Lookup(96073);
							case 0x04:
								return ResourceStrings2.Lookup(96043);
							case 0x05:
								return ResourceStrings2.Lookup(95894);
							case 0x06:
								return ResourceStrings2.Lookup(95756);
							case 0x07:
								return ResourceStrings2.Lookup(95686);
							case 0x08:
								return ResourceStrings2.Lookup(95644);
							case 0x10:
								return ResourceStrings2.Lookup(95670);
							case 0x20:
								return ResourceStrings2.Lookup(95316);
							case 0x30:
								return ResourceStrings2.Lookup(95266);
							case 0x40:
								return ResourceStrings2.Lookup(92964);
							case 0x50:
								return ResourceStrings2.Lookup(93753);
							case 0x60:
								return ResourceStrings2.Lookup(93328);
							case 0x70:
								return ResourceStrings2.Lookup(88266);
							case 0x80:
								return ResourceStrings2.Lookup(84524);
							case 0x90:
								return ResourceStrings2.Lookup(84323);
							case 0xa0:
								return ResourceStrings2.Lookup(84260);
							case 0xb0:
								return ResourceStrings2.Lookup(113321);
							case 0xc0:
								return ResourceStrings2.Lookup(84260);
							case 0xd0:
								return ResourceStrings2.Lookup(113276);
							case 0xe0:
								return ResourceStrings2.Lookup(113276);
							// These extended codes start at 0xf001 and run without gaps to 0xf01f.
							// So 0xf020, or a value such as 0x09 or 0x11, matches nothing here and
							// goes to the default.
							case 0xf001:
								return ResourceStrings2.Lookup(112969);
							case 0xf002:
								return ResourceStrings2.Lookup(112911);
							case 0xf003:
								return ResourceStrings2.Lookup(112875);
							case 0xf004:
								return ResourceStrings2.Lookup(112733);
							case 0xf005:
								return ResourceStrings2.Lookup(112683);
							case 0xf006:
								return ResourceStrings2.Lookup(114644);
							case 0xf007:
								return ResourceStrings2.Lookup(114604);
							case 0xf008:
								return ResourceStrings2.Lookup(114527);
							case 0xf009:
								return ResourceStrings2.Lookup(114410);
							case 0xf00a:
								return ResourceStrings2.Lookup(111510);
							case 0xf00b:
								return ResourceStrings2.Lookup(111361);
							case 0xf00c:
								return ResourceStrings2.Lookup(111240);
							case 0xf00d:
								return ResourceStrings2.Lookup(109611);
							case 0xf00e:
								return ResourceStrings2.Lookup(107363);
							case 0xf00f:
								return ResourceStrings2.Lookup(107200);
							case 0xf010:
								return ResourceStrings2.Lookup(107251);
							case 0xf011:
								return ResourceStrings2.Lookup(107170);
							case 0xf012:
								return ResourceStrings2.Lookup(107119);
							case 0xf013:
								return ResourceStrings2.Lookup(106977);
							case 0xf014:
								return ResourceStrings2.Lookup(106918);
							case 0xf015:
								return ResourceStrings2.Lookup(106867);
							case 0xf016:
								return ResourceStrings2.Lookup(106809);
							case 0xf017:
								return ResourceStrings2.Lookup(103190);
							case 0xf018:
								return ResourceStrings2.Lookup(103136);
							case 0xf019:
								return ResourceStrings2.Lookup(103103);
							case 0xf01a:
								return ResourceStrings2.Lookup(103029);
							case 0xf01b:
								return ResourceStrings2.Lookup(102877);
							case 0xf01c:
								return ResourceStrings2.Lookup(102818);
							case 0xf01d:
								return ResourceStrings2.Lookup(102818);
							case 0xf01e:
								return ResourceStrings2.Lookup(102715);
							case 0xf01f:
								return ResourceStrings2.Lookup(103640);
							default:
								// Unlisted PCCC codes get a prefix from Lookup(103609), the code
								// formatted with the Lookup(14430) format string, and the
								// Lookup(15718) suffix. That suffix is shared with the EIP
								// default.
								return ResourceStrings2.Lookup(103609) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(15718);
						}

					case Categories.MODBUS:
						{
							// Every Modbus message keeps the same prefix and the code formatted
							// with the Lookup(14430) format string. Codes 1 to 6, 8, 0xa and 0xb
							// choose their own suffix. Codes 7 and 9, like any other unlisted
							// value, take the default suffix.
							switch (this.code)
							{
								case 0x1:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(103520);
								case 0x2:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(101040);
								case 0x3:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(102021);
								case 0x4:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(101376);
								case 0x5:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(99260);
								case 0x6:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(98805);
								case 0x8:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(128701);
								case 0xa:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(128226);
								case 0xb:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(125746);
								default:
									return ResourceStrings2.Lookup(103502) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(125378);
							}
						}

					case Categories.GE_SRTP:
						{
							// The type is bits 8 to 15 of the code. Higher bits are dropped, so
							// 0x10205 and 0x0205 both give type 2. Types 2, 5 and 7 then also read
							// the low byte as a sub-code. The other types ignore it.
							byte bEtype = (byte)((this.code & 0xFF00) >> 8);
							switch (bEtype)
							{
								// Types 1, 3, 4, 6 and 8 to 11 each return a fixed text whatever
								// the low byte holds.
								case 01:
									return ResourceStrings2.Lookup(126179);
								case 02:
									{
										// Example: a code of 0x0205 gives type 2 and berrno 5,
										// which matches the case below. For type 2, a berrno of 0
										// has no case and goes to the default.
										byte berrno = (byte)(this.code & 0xFF);
										switch (berrno)
										{
											case 01:
												return ResourceStrings2.Lookup(120959);
											case 02:
												return ResourceStrings2.Lookup(122817);
											case 03:
												return ResourceStrings2.Lookup(122772);
											case 04:
												return ResourceStrings2.Lookup(122585);
											case 05:
												return ResourceStrings2.Lookup(120084);
											case 255:
												return ResourceStrings2.Lookup(120047);
											case 254:
												return ResourceStrings2.Lookup(117593);
											case 253:
												return ResourceStrings2.Lookup(117481);
											default:
												// Unlisted sub-codes are shown as decimal, because
												// berrno.ToString() is called without a format
												// string. The text then ends with the Lookup(117218)
												// suffix, which the type 7 fallback and the overall
												// type fallback also use.
												return ResourceStrings2.Lookup(117359) + berrno.ToString() + ResourceStrings2.Lookup(117218);
										}
									}
								case 03:
									return ResourceStrings2.Lookup(117180);
								case 04:
									return ResourceStrings2.Lookup(117095);
								case 05:
									{
										// The type 5 table counts down from 255 to 178, then lists
										// scattered lower values. For example, code 0x0502 gives
										// type 5 and berrno 2, which is not listed. It gets the
										// default text: Lookup(161725), the number 2 in decimal,
										// then Lookup(161645).
										byte berrno = (byte)(this.code & 0xFF);
										switch (berrno)
										{
											case 255:
												return ResourceStrings2.Lookup(116944);
											case 254:
												return ResourceStrings2.Lookup(116646);
											case 253:
												return ResourceStrings2.Lookup(115968);
											case 252:
												return ResourceStrings2.Lookup(115846);
											case 251:
												return ResourceStrings2.Lookup(146730);
											case 250:
												return ResourceStrings2.Lookup(146662);
											case 249:
												return ResourceStrings2.Lookup(146608);
											case 248:
												return ResourceStrings2.Lookup(146446);
											case 247:
												return ResourceStrings2.Lookup(144349);
											case 246:
												return ResourceStrings2.Lookup(144292);
											case 245:
												return ResourceStrings2.Lookup(144150);
											case 244:
												return ResourceStrings2.Lookup(136365);
											case 243:
												return ResourceStrings2.Lookup(134088);
											case 242:
												return ResourceStrings2.Lookup(133841);
											case 241:
												return ResourceStrings2.Lookup(133795);
											case 240:
												return ResourceStrings2.Lookup(133639);
											case 239:
												return ResourceStrings2.Lookup(133606);
											case 238:
												return ResourceStrings2.Lookup(133560);
											case 237:
												return ResourceStrings2.Lookup(133496);
											case 236:
												return ResourceStrings2.Lookup(133412);
											case 235:
												return ResourceStrings2.Lookup(133347);
											case 234:
												return ResourceStrings2.Lookup(133294);
											case 233:
												return ResourceStrings2.Lookup(133242);
											case 232:
												return ResourceStrings2.Lookup(133173);
											case 231:
												return ResourceStrings2.Lookup(135054);
											case 230:
												return ResourceStrings2.Lookup(134988);
											case 229:
												return ResourceStrings2.Lookup(134913);
											case 228:
												return ResourceStrings2.Lookup(134865);
											case 227:
												return ResourceStrings2.Lookup(134840);
											case 226:
												return ResourceStrings2.Lookup(134657);
											case 225:
												return ResourceStrings2.Lookup(134626);
											case 224:
												return ResourceStrings2.Lookup(134479);
											case 223:
												return ResourceStrings2.Lookup(134400);
											case 222:
												return ResourceStrings2.Lookup(134361);
											case 221:
												return ResourceStrings2.Lookup(134326);
											case 220:
												return ResourceStrings2.Lookup(134173);
											case 219:
												return ResourceStrings2.Lookup(132048);
											case 218:
												return ResourceStrings2.Lookup(132008);
											case 217:
												return ResourceStrings2.Lookup(131940);
											case 216:
												return ResourceStrings2.Lookup(131788);
											case 215:
												return ResourceStrings2.Lookup(131739);
											case 214:
												return ResourceStrings2.Lookup(131691);
											case 213:
												return ResourceStrings2.Lookup(131637);
											case 212:
												return ResourceStrings2.Lookup(131472);
											case 211:
												return ResourceStrings2.Lookup(131429);
											case 210:
												return ResourceStrings2.Lookup(131294);
											case 209:
												return ResourceStrings2.Lookup(131233);
											case 208:
												return ResourceStrings2.Lookup(131098);
											case 207:
												return ResourceStrings2.Lookup(133001);
											case 206:
												return ResourceStrings2.Lookup(132967);
											case 205:
												return ResourceStrings2.Lookup(132820);
											case 204:
												return ResourceStrings2.Lookup(132696);
											case 203:
												return ResourceStrings2.Lookup(132545);
											case 202:
												return ResourceStrings2.Lookup(132513);
											case 201:
												return ResourceStrings2.Lookup(132460);
											case 200:
												return ResourceStrings2.Lookup(132300);
											case 199:
												return ResourceStrings2.Lookup(132267);
											case 198:
												return ResourceStrings2.Lookup(132108);
											case 197:
												return ResourceStrings2.Lookup(162790);
											case 196:
												return ResourceStrings2.Lookup(162627);
											case 195:
												return ResourceStrings2.Lookup(162587);
											case 194:
												return ResourceStrings2.Lookup(162516);
											case 193:
												return ResourceStrings2.Lookup(162489);
											case 192:
												return ResourceStrings2.Lookup(162314);
											case 191:
												return ResourceStrings2.Lookup(162257);
											case 190:
												return ResourceStrings2.Lookup(162215);
											case 189:
												return ResourceStrings2.Lookup(162060);
											case 188:
												return ResourceStrings2.Lookup(162004);
											case 187:
												return ResourceStrings2.Lookup(161958);
											case 186:
												return ResourceStrings2.Lookup(161795);
											case 185:
												return ResourceStrings2.Lookup(163823);
											case 184:
												return ResourceStrings2.Lookup(163658);
											case 183:
												return ResourceStrings2.Lookup(163647);
											case 182:
												return ResourceStrings2.Lookup(163514);
											case 181:
												return ResourceStrings2.Lookup(163375);
											case 180:
												return ResourceStrings2.Lookup(163201);
											case 179:
												return ResourceStrings2.Lookup(163186);
											case 178:
												return ResourceStrings2.Lookup(162969);
											case 70:
												return ResourceStrings2.Lookup(162929);
											case 71:
												return ResourceStrings2.Lookup(162867);
											case 105:
												return ResourceStrings2.Lookup(160757);
											case 107:
												return ResourceStrings2.Lookup(160583);
											case 108:
												return ResourceStrings2.Lookup(160540);
											case 111:
												return ResourceStrings2.Lookup(160469);
											case 113:
												return ResourceStrings2.Lookup(160366);
											case 127:
												return ResourceStrings2.Lookup(160289);
											case 133:
												return ResourceStrings2.Lookup(160242);
											case 143:
												return ResourceStrings2.Lookup(160180);
											case 144:
												return ResourceStrings2.Lookup(160001);
											case 147:
												return ResourceStrings2.Lookup(159936);
											case 148:
												return ResourceStrings2.Lookup(159900);
											case 149:
												return ResourceStrings2.Lookup(159834);
											case 172:
												return ResourceStrings2.Lookup(159767);
											case 174:
												return ResourceStrings2.Lookup(161775);
											default:
												return ResourceStrings2.Lookup(161725) + berrno.ToString() + ResourceStrings2.Lookup(161645);

										}
									}
								case 06:
									return ResourceStrings2.Lookup(161571);
								case 07:
									{
										// Type 7 repeats the pattern of type 2, but here a
										// sub-code of 0 has its own text. Values 6 to 252 fall
										// through to the default.
										byte berrno = (byte)(this.code & 0xFF);
										switch (berrno)
										{
											case 00:
												return ResourceStrings2.Lookup(161424);
											case 01:
												return ResourceStrings2.Lookup(161249);
											case 02:
												return ResourceStrings2.Lookup(161172);
											case 03:
												return ResourceStrings2.Lookup(161095);
											case 04:
												return ResourceStrings2.Lookup(161033);
											case 05:
												return ResourceStrings2.Lookup(161077);
											case 255:
												return ResourceStrings2.Lookup(161017);
											case 254:
												return ResourceStrings2.Lookup(160936);
											case 253:
												return ResourceStrings2.Lookup(160863);
											default:
												// Like the type 2 fallback, this shows the sub-code
												// in decimal, but it uses a different prefix before
												// the shared Lookup(117218) suffix.
												return ResourceStrings2.Lookup(160777) + berrno.ToString() + ResourceStrings2.Lookup(117218);
										}
									}
								case 08:
									return ResourceStrings2.Lookup(158667);
								case 09:
									return ResourceStrings2.Lookup(158652);
								case 10:
									return ResourceStrings2.Lookup(158500);
								case 11:
									return ResourceStrings2.Lookup(158370);
								case 40:
									// Types 40 to 48 all build the same text: the Lookup(158314)
									// prefix followed by the type byte formatted with the
									// Lookup(158235) format string. Only the number shown differs
									// between them.
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 41:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 42:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 43:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 44:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 45:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 46:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 47:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 48:
									return ResourceStrings2.Lookup(158314) + bEtype.ToString(ResourceStrings2.Lookup(158235));
								case 49:
									return ResourceStrings2.Lookup(158118);
								default:
									// Type 0, types 12 to 39 and types above 49 all reach this
									// fallback. The type byte is formatted with the Lookup(158235)
									// format string and wrapped in a prefix and the shared
									// Lookup(117218) suffix.
									return ResourceStrings2.Lookup(157945) + bEtype.ToString(ResourceStrings2.Lookup(158235)) + ResourceStrings2.Lookup(117218);
							}
						}

					case Categories.SI_S7:
						// The whole code is matched. Listed codes share the Lookup(157859) prefix
						// and the formatted code, and only the suffix varies. Codes 53765 and
						// 53766 share a suffix, as do 53769 and 53774.
						switch (this.code)
						{
							case 1:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(157800);
							case 3:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159689);
							case 4:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159647);
							case 5:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159556);
							case 6:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159361);
							case 7:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159414);
							case 10:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159270);
							case 133:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159065);
							case 32768:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(159016);
							case 32769:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(158924);
							case 33025:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(158951);
							case 33026:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(158849);
							case 33027:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(158866);
							case 33028:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(158904);
							case 33029:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156587);
							case 33030:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156429);
							case 33031:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156398);
							case 33034:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156321);
							case 33280:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156232);
							case 33536:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156266);
							case 34048:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156276);
							case 34560:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156191);
							case 34562:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156207);
							case 53761:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156208);
							case 53762:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156112);
							case 53763:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156147);
							case 53764:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156058);
							case 53765:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156079);
							case 53766:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156079);
							case 53767:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156086);
							case 53769:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(155991);
							case 53774:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(155991);
							case 53776:
								return ResourceStrings2.Lookup(157859) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(156031);
							default:
								// The fallback uses its own prefix and suffix, not the listed-case
								// prefix. For example, code 2 is not listed, so it gets
								// Lookup(155929), the formatted code and Lookup(155945).
								return ResourceStrings2.Lookup(155929) + this.code.ToString(ResourceStrings2.Lookup(14430)) + ResourceStrings2.Lookup(155945);
						}

					default:
						// This branch is reached by AB_CSP or by any category value without a
						// case, including an integer cast to Categories. It returns the stored
						// text with no prefix. Only the string constructor sets that text, and it
						// always uses SYSTEM, so in this branch the text is whatever that field
						// holds, null by default.
						return this.strMessage;
				}
			}
		}

		/// <summary>Timestamp</summary>
		/// <value>Error event message timestamp</value>
		/// <remarks>Timestamp of the error condition</remarks>
		public DateTime Timestamp
		{
			get
			{
				// This is the value captured at construction. Repeated reads return the same
				// moment.
				return this.timestamp;
			}
		}

	}
}



namespace JaltaTec.EvtaVel
{
	/// <summary>EvtaVel Channel Exception Class</summary>
	// Input parameters: none
	// Output parameters: none
	[Serializable]
	public sealed class ChannelException : ApplicationException
	{
		/// <summary>Channel Event Args instance</summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ChannelEventArgs e;
		/// <summary>Channel Event Error Category</summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ChannelEventArgs.Categories c_cat;
		/// <summary>Channel Event Error Code</summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ChannelEventArgs.ErrorCodes c_errcode;

		// Purpose: Creates a channel exception instance from the specified channel event error data.

		/// <summary>InChannel Exception Constructor</summary>
		/// <param name="args">Channel event arguments</param>
		/// <remarks>
		/// Constructs a channel excepton from the specified event channel error.
		/// </remarks>
		internal ChannelException(ChannelEventArgs args)
			: base(args.Message)
		{
			// The category is copied from args once, so Category keeps returning this value
			// without going back to args.
			this.c_cat = args.Category;
			// An enum cast in C# does not check that the value matches a named member, so any
			// integer code is carried through unchanged as a ChannelEventArgs.ErrorCodes value.
			this.c_errcode = (ChannelEventArgs.ErrorCodes)args.ErrorCode;
			// The same args instance is kept, so SourceEventArgs hands back the object the
			// exception was built from. The base constructor has already turned its Message into
			// the exception text.
			this.e = args;
		}

		// Purpose: Creates a channel exception instance from the specified channel event error data.

		/// <summary>InChannel Exception Constructor (Additional Inner Exception Object)</summary>
		/// <param name="args">Channel event arguments</param>
		/// <param name="innerException">The inner exception responsible for the error</param>
		/// <remarks>
		/// Constructs a channel exception from the specified event channel error.  Supplies additional inner exception information as well.
		/// </remarks>
		internal ChannelException(ChannelEventArgs args, Exception innerException)
			: base(args.Message, innerException)
		{
			// This performs the same copying as the single-argument constructor. The inner
			// exception goes to the base class, where it is exposed through
			// Exception.InnerException.
			this.c_cat = args.Category;
			this.c_errcode = (ChannelEventArgs.ErrorCodes)args.ErrorCode;
			this.e = args; ;
		}

		/// <summary>Channel Event Argument</summary>
		/// <value>ChannelEventArgs instance. If not null, this is the underlying error condition responsible for this error exception.</value>
		/// <remarks>The ChannelEventArgs instance.  If not null, this is the underlying error condition responsible for this error exception.</remarks>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		internal ChannelEventArgs SourceEventArgs
		{
			get
			{
				// This returns the constructor's argument, which is internal and hidden from the
				// debugger, as the backing field is.
				return this.e;
			}
		}

		/// <summary>Error code</summary>
		/// <value>Error code</value>
		/// <remarks>The device error code enumeration assigned to this specific exception.</remarks>
		public ChannelEventArgs.ErrorCodes ErrorCode
		{
			// This returns the code copied at construction, not a fresh read from SourceEventArgs.
			get
			{
				return this.c_errcode;
			}
		}

		/// <summary>Error category</summary>
		/// <value>Error category</value>
		/// <remarks>The device error category enumeration assigned to this specific exception.</remarks>
		public ChannelEventArgs.Categories Category
		{
			// This returns the category copied at construction, not a fresh read from
			// SourceEventArgs.
			get
			{
				return this.c_cat;
			}
		}


	}


}
