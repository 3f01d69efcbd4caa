/*
 * Turns a channel's pixel array into other forms: 24-bit colors packed as 0xRRGGBB ints, a
 * System.Drawing bitmap built from them, an 8-bit gray channel, a typed copy of the raw values,
 * and an unmanaged C.ChannelC struct for native calls. It also creates and feeds averaging
 * calculators. generateBmp relies on calcColor24, which branches on dataFormat_ for the color
 * channel and on the runtime element type of data_ for every other channel. Non-color pixels are
 * either scaled against a min/max range and mapped through a palette, or, when Pix.isValid flags
 * them, painted with the color of their invalidation reason. toChannelC allocates unmanaged memory
 * that freeChannelC later releases.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using JalveTia.C;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using ZalneDex;
using Microsoft.Win32;
using Newtonsoft.Json;
using ColorPalette = JalveTia.Enums.ColorPalette;

namespace JalveTia.Classes
{
	public partial class Channel<TPix> : Channel where TPix : struct
	{
		/// <summary>
		/// generates a standard RGB24 Bitmap
		/// </summary>
		/// <param name="colorPalette">use this palette for distance object or amplitude, if ColorPalette.Default it shitch to the standard palette</param>
		/// <returns>a Bitmap if successful or null</returns>
		public override Bitmap generateBmp(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids)
		{
			// Both handled failures end in null: an ArgumentException from the Bitmap constructor,
			// such as for a zero or negative size, or running out of memory. A
			// NotSupportedException from calcColor24 is not caught here and reaches the caller.
			try
			{
				int[] colorData = calcColor24(colorPalette, minMaxRange, colorMapOfInvalids);

				// calcColor24 returns null only from its own OutOfMemoryException handler;
				// unsupported formats throw instead.
				if (colorData == null)
					return null;

				// With Format32bppRgb each int of colorData becomes one pixel and its unused high
				// byte is ignored, so the packed 0xRRGGBB values need no further conversion.
				Bitmap bmp = new Bitmap(xRes, yRes, PixelFormat.Format32bppRgb); ;
				BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, xRes, yRes), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
				// Copies all xRes*yRes ints as one block. This works because a 32-bit format's
				// stride is exactly xRes*4 bytes, so rows carry no padding between them.
				Marshal.Copy(colorData, 0, bmpData.Scan0, colorData.Length);
				bmp.UnlockBits(bmpData);

				return bmp;
			}
			catch (ArgumentException)
			{ return null; }
			catch (OutOfMemoryException)
			{ return null; }
		}//generateBmp

		/// <summary>
		/// Returns one packed 0xRRGGBB int per pixel, xRes*yRes in total. The color channel is
		/// decoded according to its data format. Other channels are scaled into 0..255 and looked
		/// up in a palette. For example, with min 500 and amplitude 1000, the value 1000 gives
		/// (1000-500)*255/1000 = 127 after truncation, and that index goes to Helper.pixToRgb24.
		/// </summary>
		override public int[] calcColor24(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids)
		{
			try
			{
				// The array starts zeroed, so any pixel a branch does not write stays black.
				int[] colorData = new int[xRes * yRes];

				if (id == C.ChannelId.Color)
				{
					if (dataFormat_ == C.DataFormat.Rgb24)
					{
						// BlockCopy counts in bytes: 4 * data.Count copies one int per entry, so
						// stored Rgb24 values are taken as already packed colors.
						Buffer.BlockCopy(data_, 0, colorData, 0, 4 * data.Count);
					}
					else if (dataFormat_ == C.DataFormat.Yuv422)
					{
						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorCurr = pColorData;

								// In Yuv422 two 16-bit words describe two pixels. The first word
								// holds Y1 in its high byte and U in its low byte; the second
								// holds Y2 and V. isY records which word of the pair is being
								// read.
								int y1 = 0, u = 0, y2 = 0, v = 0;
								bool isY = true;

								if (data_ is ushort[] vals)
								{
									foreach (ushort val in vals)
									{
										if (isY)//y1u,y2v
										{
											// Y is offset by 16 and U and V by 128 before the
											// integer YUV-to-RGB formula. Its coefficients are
											// scaled by 256, and the +128 rounds before the >>8.
											y1 = (val >> 8) - 16;
											u = (val & 0xFF) - 128;
										}
										else
										{
											y2 = (val >> 8) - 16;
											v = (val & 0xFF) - 128;

											// clampByte keeps each sum within 0..255. Example:
											// Y=235, U=V=128 gives y1=219 and (298*219+128)>>8 =
											// 255, which is white.
											var r1 = Utils.clampByte((298 * y1 + 409 * v + 128) >> 8);
											var g1 = Utils.clampByte((298 * y1 - 100 * u - 208 * v + 128) >> 8);
											var b1 = Utils.clampByte((298 * y1 + 516 * u + 128) >> 8);
											*pColorCurr++ = (r1 << 16 | g1 << 8 | b1);

											var r2 = Utils.clampByte((298 * y2 + 409 * v + 128) >> 8);
											var g2 = Utils.clampByte((298 * y2 - 100 * u - 208 * v + 128) >> 8);
											var b2 = Utils.clampByte((298 * y2 + 516 * u + 128) >> 8);
											*pColorCurr++ = (r2 << 16 | g2 << 8 | b2);
										}
										// Toggles after every word, so both pixels are written
										// only on the second word of a pair. A trailing unpaired
										// word writes nothing.
										isY = !isY;
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.Yuv444)
					{
						uint rgb = 0;

						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorDataCur = pColorData;

								// Each int packs Y from bit 16 up, U in bits 8-15 and V in bits
								// 0-7. Here r1, g1 and b1 hold those offset Y, U and V values, and
								// the same formula as the Yuv422 branch applies.
								if (data_ is int[] vals)
								{
									foreach (int yuv in vals)
									{
										int r1 = (yuv >> 16) - 16;
										int g1 = ((yuv >> 8) & 0xff) - 128;
										int b1 = (yuv & 0xff) - 128;

										var r = Utils.clampByte((298 * r1 + 409 * b1 + 128) >> 8);
										var g = Utils.clampByte((298 * r1 - 100 * g1 - 208 * b1 + 128) >> 8);
										var b = Utils.clampByte((298 * r1 + 516 * g1 + 128) >> 8);
										rgb = (uint)(r << 16 | g << 8 | b);
										*pColorDataCur++ = (int)rgb;
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.Yuv444UYV)
					{
						uint rgb = 0;

						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorDataCur = pColorData;

								if (data_ is int[] vals)
								{
									foreach (int yuv in vals)
									{
										// UYV order puts U from bit 16 up, Y in bits 8-15 and V in
										// bits 0-7. Only the unpacking differs from the Yuv444
										// branch.
										int u1 = (yuv >> 16) - 128;
										int y1 = ((yuv >> 8) & 0xff) - 16;
										int v1 = (yuv & 0xff) - 128;

										var r = Utils.clampByte((298 * y1 + 409 * v1 + 128) >> 8);
										var g = Utils.clampByte((298 * y1 - 100 * u1 - 208 * v1 + 128) >> 8);
										var b = Utils.clampByte((298 * y1 + 516 * u1 + 128) >> 8);
										rgb = (uint)(r << 16 | g << 8 | b);
										*pColorDataCur++ = (int)rgb;
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.Rgb565)
					{
						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorDataCur = pColorData;

								if (data_ is ushort[] vals)
								{
									// One table lookup per pixel, indexed by the whole 16-bit
									// value, so lutRgb565ToRgb24 needs an entry for every value
									// from 0 to 65535.
									foreach (ushort val in vals)
									{
										*pColorDataCur++ = Helper.lutRgb565ToRgb24[val];
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.Jpeg)
					{
						// The Jpeg format requires data_ to be a byte array holding the compressed
						// stream. Only the first decoded frame is used.
						MemoryStream ms = new MemoryStream((byte[])(object)data_);
						BitmapFrame bmp = new JpegBitmapDecoder((System.IO.Stream)ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
						const int nShift = 3;
						int nBufferSize = xRes * yRes * 4;
						byte[] yuvBuffer = new byte[nBufferSize];

						// A stride of xRes*3 copies three bytes per pixel into yuvBuffer. The loop
						// below reads them in the same groups of three, putting the first byte
						// into bits 0-7, the second into bits 8-15 and the third into bits 16-23.
						bmp.CopyPixels(yuvBuffer, xRes * nShift, 0);

						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								fixed (byte* pYuv = yuvBuffer)
								{
									int* pColorCurr = pColorData;
									byte* pYuvCurr = pYuv;

									for (int i = 0; i < colorData.Length; i++)
									{
										*pColorCurr = (byte)*pYuvCurr++;
										*pColorCurr |= (byte)*pYuvCurr++ << 8;
										*pColorCurr++ |= (byte)*pYuvCurr++ << 16;
									}
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.UInt8)
					{
						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorDataCur = pColorData;
								// The gray byte is repeated into all three color bytes, so 0x80
								// becomes 0x808080.
								if (data_ is byte[] vals)
								{
									foreach (byte val in vals)
									{
										*pColorDataCur++ = (val << 16 | val << 8 | val);
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else if (dataFormat_ == C.DataFormat.Float64)
					{
						unsafe
						{
							fixed (int* pColorData = colorData)
							{
								int* pColorDataCur = pColorData;
								if (data_ is double[] vals)
								{
									// Each double is truncated to an int and used directly as a
									// packed color.
									foreach (double val in vals)
									{
										int rgb24 = (int)val;//eben
										*pColorDataCur++ = rgb24;
									}
								}
								else
								{
									throw new NotSupportedException("Channel: calcColorData " + pxType);
								}
							}
						}
					}
					else
					{ throw new NotSupportedException("Channel: calcColorData Color data format!" + dataFormat_); }
				}//if color
				else
				{
					// Default stands for the standard palette of this channel id.
					if (colorPalette == ColorPalette.Default)
						colorPalette = Helper.getStdColorPalette(id);

					// colorsInvalidation is indexed by the numeric value of an
					// Invalidation.Reason.
					int[] colorsInvalidation = Invalidation.getColors(colorMapOfInvalids);

					// Without a caller-supplied range, initMinMaxRange provides the scaling
					// bounds.
					if (minMaxRange == null)
						minMaxRange = initMinMaxRange();

					unsafe
					{
						fixed (int* pColorData = colorData)
						{
							int* pColorDataCur = pColorData;

							// Every branch needs data_, validRange, valuesToIgnore and minMaxRange
							// to share one element type. The ushort, byte and int branches also
							// check TPix. If any check fails, control falls through to the
							// NotSupportedException after the chain. A matching branch returns
							// from inside.
							if (data_ is ushort[] vals && typeof(TPix) == typeof(ushort))
							{
								if (validRange is MinMaxRange<ushort> vr)
								{
									if (valuesToIgnore is ushort[] vi)
									{
										if (minMaxRange is MinMaxRange<ushort> mmr)
										{
											foreach (ushort val in vals)
											{
												int indeOfMatchingInvalid;
												// A non-negative result is an index into
												// reasonsToIgnore_ and selects that reason's color.
												// A negative result sends the value through the
												// palette.
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 /  mmr.amplitude));
											}

											return colorData;
										}
									}
								}
							}
							else if (data_ is short[] valss)
							{
								if (validRange is MinMaxRange<short> vr)
								{
									if (valuesToIgnore is short[] vi)
									{
										if (minMaxRange is MinMaxRange<short> mmr)
										{
											foreach (short val in valss)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
										}
									}
								}
							}
							else if (data_ is byte[] valsb && typeof(TPix) == typeof(byte))
							{
								if (validRange is MinMaxRange<byte> vr)
								{
									if (valuesToIgnore is byte[] vi)
									{
										if (minMaxRange is MinMaxRange<byte> mmr)
										{
											foreach (byte val in valsb)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
											}
									}
								}
							}//else if
							else if (data_ is int[] vali && typeof(TPix) == typeof(int))
							{
								if (validRange is MinMaxRange<int> vr)
								{
									if (valuesToIgnore is int[] vi)
									{
										if (minMaxRange is MinMaxRange<int> mmr)
										{
											// Converting to double before subtracting keeps (val -
											// min) * 255 from overflowing int once the difference
											// passes about 8.4 million.
											foreach (int val in vali)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)(((double)val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
										}
									}
								}
							}
							else if (data_ is float[] valsf)
							{
								if (validRange is MinMaxRange<float> vr)
								{
									if (valuesToIgnore is float[] vi)
									{
										if (minMaxRange is MinMaxRange<float> mmr)
										{
											foreach (float val in valsf)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
										}
									}
								}
							}
							else if (data_ is double[] valsd)
							{
								if (validRange is MinMaxRange<double> mmResult)
								{
									if (valuesToIgnore is double[] vi)
									{
										if (minMaxRange is MinMaxRange<double> mmr)
										{
											// Here the valid range is bound as mmResult, and mmr
											// remains the scaling range.
											foreach (double val in valsd)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, mmResult, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
											}
									}
								}
							}
							else if (data_ is sbyte[] valse)
							{
								if (validRange is MinMaxRange<sbyte> vr)
								{
									if (valuesToIgnore is sbyte[] vi)
									{
										if (minMaxRange is MinMaxRange<sbyte> mmr)
										{
											foreach (sbyte val in valse)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)((val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
											}
									}
								}
							}
							else if (data_ is uint[] valsui)
							{
								if (validRange is MinMaxRange<uint> vr)
								{
									if (valuesToIgnore is uint[] vi)
									{
										if (minMaxRange is MinMaxRange<uint> mmr)
										{
											// The double conversion also stops uint subtraction
											// from wrapping around when val is below min.
											foreach (uint val in valsui)
											{
												int indeOfMatchingInvalid;
												indeOfMatchingInvalid = (int)Pix.isValid(val, vr, vi);

												if (indeOfMatchingInvalid >= 0)
													*pColorDataCur++ = colorsInvalidation[(int)reasonsToIgnore_[indeOfMatchingInvalid]];
												else
													*pColorDataCur++ = Helper.pixToRgb24(colorPalette, (int)(((double)val - mmr.min) * 255 / mmr.amplitude));
											}

											return colorData;
											}
									}
								}
							}

							// Reached when no element-type branch matched or one of its nested
							// type checks failed.
							throw new NotSupportedException("Channel: ".prename("calcColor24") + minMaxRange.pxType);
						}//pColorData
					}//unsafe
				}//else

				// Only the color-channel path gets here; the palette path returns inside its
				// branch or throws.
				return colorData;
			}
			catch (OutOfMemoryException)
			{ return null; }
		}//calcColor24

		/// <summary>
		/// Converts only the color channel to one gray byte per pixel. A channel that is already
		/// UInt8 is returned as the same instance, not a copy, so changes to the result show up in
		/// this channel.
		/// </summary>
		override public Channel<byte> toGray8()
		{
			if (id != C.ChannelId.Color)
				throw new NotSupportedException("Channel: ".prename("toGray8")+": must be color! use other toGray8(...)");

			if (dataFormat == C.DataFormat.UInt8)
				return (Channel<byte>)(object)(this);

			try
			{
				// One byte per pixel; the branches below fill it in order.
				byte[] data = new byte[xRes * yRes];

				if (dataFormat_ == C.DataFormat.Yuv422)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorCurr = pColorData;

							if (data_ is ushort[] vals)
							{
								// Keeps only the high byte of each word, which is Y1 or Y2. Luma
								// is used without removing the 16 offset, and each word gives one
								// gray pixel.
								foreach (ushort val in vals)
								{
									*pColorCurr++ = (byte)(val >> 8);
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					// The new channel is built from this one, with UInt8 format, a full 0..255
					// valid range, and empty ignore-value, reason and metadata arrays.
					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else if (dataFormat_ == C.DataFormat.Yuv444)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorDataCur = pColorData;
							if (data_ is int[] vals)
							{
								foreach (int yuv in vals)
								{
									// Unpacked exactly as in calcColor24's Yuv444 branch. The
									// resulting RGB is then averaged without weights: pure red
									// (255,0,0) gives 85, where the weighted formula of the Rgb24
									// branch gives 76.
									int y1 = (yuv >> 16) - 16;
									int u1 = ((yuv >> 8) & 0xff) - 128;
									int v1 = (yuv & 0xff) - 128;

									var r = Utils.clampByte((298 * y1 + 409 * v1 + 128) >> 8);
									var g = Utils.clampByte((298 * y1 - 100 * u1 - 208 * v1 + 128) >> 8);
									var b = Utils.clampByte((298 * y1 + 516 * u1 + 128) >> 8);
									*pColorDataCur++ = (byte)((r + g+b) / 3);
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else if (dataFormat_ == C.DataFormat.Yuv444UYV)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorDataCur = pColorData;
							if (data_ is int[] vals)
							{
								foreach (int yuv in vals)
								{
									// Same as the Yuv444 branch apart from the UYV byte order.
									int u1 = (yuv >> 16) - 128;
									int y1 = ((yuv >> 8) & 0xff) - 16;
									int v1 = (yuv & 0xff) - 128;

									var r = Utils.clampByte((298 * y1 + 409 * v1 + 128) >> 8);
									var g = Utils.clampByte((298 * y1 - 100 * u1 - 208 * v1 + 128) >> 8);
									var b = Utils.clampByte((298 * y1 + 516 * u1 + 128) >> 8);
									*pColorDataCur++ = (byte)((r + g + b) / 3);
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else if (dataFormat_ == C.DataFormat.Rgb565)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorDataCur = pColorData;

							if (data_ is ushort[] vals)
							{
								// Gray values come from a 65536-entry table indexed by the whole
								// 16-bit value.
								foreach (ushort val in vals)
								{
									*pColorDataCur++= Helper.lutRgb565ToGray8[val];
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else if (dataFormat_ == C.DataFormat.Jpeg)
				{
					// Jpeg data has no gray conversion here and always throws.
					throw new NotImplementedException("cannot convert from jpeg".prename("toGray8"));
				}//if
				else if (dataFormat == C.DataFormat.Float64)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorDataCur = pColorData;
							if (data_ is double[] vals)
							{
								foreach (double valD in vals)
								{
									// Weighted luma: pure green (0,255,0) gives 0.587*255 =
									// 149.685, truncated to 149 by the byte cast.
									Utils.splitRgb24((int)valD, out byte r, out byte g, out byte b);
									*pColorDataCur++ = (byte)(0.299 * r + 0.587 * g + 0.114 * b);
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else if (dataFormat == C.DataFormat.Rgb24)
				{
					unsafe
					{
						fixed (byte* pColorData = data)
						{
							byte* pColorDataCur = pColorData;
							if (data_ is int[] vals)
							{
								foreach (int val in vals)
								{
									Utils.splitRgb24((int)val, out byte r, out byte g, out byte b);
									*pColorDataCur++ = (byte)(0.299 * r + 0.587 * g + 0.114 * b);
								}
							}
							else
							{
								throw new NotSupportedException("Channel: calcColorData " + pxType);
							}
						}
					}

					return new Channel<byte>(this, C.ChannelId.Color, -1, -1, C.Unit.UnitLess, -1, -1, -1, null, -1, null, data, C.DataFormat.UInt8, new MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
				}
				else
				{
					throw new NotSupportedException("Channel: ".prename("toGray8") + ": unsupported dataFormat: " + dataFormat_);
				}
			}
			catch (OutOfMemoryException)
			{ return null; }
		}//toGray8
			
		/// <summary>
		/// copy raw frame data to an array directly interpretable from user
		/// </summary>
		///<exception cref="AccessViolationException">cannot be thrown so far</exception>
		public override T[] getData<T>()
		{
			// Both paths return a new array, so the caller can change it without touching the
			// channel. The second path converts each value with Pix.convert.
			if (typeof(T) == typeof(TPix))
			{
				return (T[])(object)data_.ToArray();
			}
			else
			{
				T[] tgt = new T[data_.Length];
				int i = 0;
				foreach (TPix val in data_)
					tgt[i++] = Pix.convert<TPix, T>(val);

				return tgt;
			}
		}
	

		/// <summary>
		/// Allocates the struct with AllocHGlobal and copies the header fields into it. xRes, yRes
		/// and other fields are narrowed, so xRes and yRes are cut to 16 bits and sequenceCounter
		/// and lensIndex to 8. The result must be released with freeChannelC.
		/// </summary>
		internal override unsafe C.ChannelC* toChannelC()
		{
			C.ChannelC* pChannelC = (C.ChannelC*)Marshal.AllocHGlobal(sizeof(C.ChannelC));

			pChannelC->id = id;
			pChannelC->xRes = (UInt16)xRes;
			pChannelC->yRes = (UInt16)yRes;
			pChannelC->dataFormat = dataFormat_;
			pChannelC->unit = unit;
			pChannelC->integrationTime = (UInt32)integrationTime;
			pChannelC->modulationFrequency = (UInt32)modulationFrequency;
			pChannelC->lensIndex = (byte)lensIndex;
			pChannelC->flags = flags;
			pChannelC->sequenceCounter = (byte)sequenceCounter;
			pChannelC->gain = gain;
			// dataLen is a byte count: element count times bytesPerPixel. A 640x480 ushort channel
			// gives 307200*2 = 614400.
			pChannelC->dataLen = (UInt32)(data_.Length * bytesPerPixel);
			pChannelC->metadataLen = (UInt32)metadata_.Length;

			// An empty channel gets a null data pointer and no allocation.
			if (data_.Length == 0)
			{
				pChannelC->data = null;
			}
			else
			{
				// Each branch below copies element by element through a pointer of the matching
				// type into the dataLen-byte buffer.
				pChannelC->data = (byte*)Marshal.AllocHGlobal((Int32)pChannelC->dataLen);

				if (data_ is ushort[] vals)
				{
					fixed (ushort* pVals = vals)
					{
						ushort* pData = pVals;
						ushort* pPxC = (ushort*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}
				else if (data_ is short[] valss)
				{
					fixed (short* pVals = valss)
					{
						short* pData = pVals;
						short* pPxC = (short*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}//else if
				else if (data_ is byte[] valsb)
				{
					fixed (byte* pVals = valsb)
					{
						byte* pData = pVals;
						byte* pPxC = pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}//else if
				else if (data_ is int[] valsi)
				{
					fixed (int* pVals = valsi)
					{
						int* pData = pVals;
						int* pPxC = (int*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}//else if
				else if (data_ is float[] valsf)
				{
					fixed (float* pVals = valsf)
					{
						float* pData = pVals;
						float* pPxC = (float*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}
				else if (data_ is double[] valsd)
				{
					fixed (double* pVals = valsd)
					{
						double* pData = pVals;
						double* pPxC = (double*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}
				else  if(data_ is sbyte[] valse)
				{
					fixed (sbyte* pVals = valse)
					{
						sbyte* pData = pVals;
						sbyte* pPxC = (sbyte*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}
				else if (data_ is uint[] valsui)
				{
					fixed (uint* pVals = valsui)
					{
						uint* pData = pVals;
						uint* pPxC = (uint*)pChannelC->data;
						for (int i = 0; i < data_.Length; i++)
							*pPxC++ = *pData++;
					}
				}
			}//else

			if (metadata_.Length == 0)
			{
				pChannelC->metadata = null;
			}
			else
			{
				// An array of pointers, one per metadata entry, each holding what toMetadataC
				// returns for that entry.
				pChannelC->metadata = (C.MetadataC**)Marshal.AllocHGlobal(metadata_.Length * sizeof(C.MetadataC*));

				for (int i = 0; i < metadata_.Length; i++)
				{
					pChannelC->metadata[i] = metadata_[i].toMetadataC();
				}
			}

			return pChannelC;
		}//toChannelC

		/// <summary>
		///	!!! you will need it after channelC was marshaled to managed !!!
		/// </summary>
		[Obsolete("fix me by calling channel.freeMetadataC")]
		internal unsafe void freeChannelC(C.ChannelC* channelC)
		{
			// The data buffer and pointer array are freed before the struct because their
			// addresses are read from it. FreeHGlobal on a zero pointer does nothing, so the null
			// fields of an empty channel are allowed.
			Marshal.FreeHGlobal((IntPtr)channelC->data);
			channelC->data = (byte*)0;

			Marshal.FreeHGlobal((IntPtr)channelC->metadata);
			channelC->metadata = (C.MetadataC**)0;

			Marshal.FreeHGlobal((IntPtr)channelC);
			// Only the local parameter is cleared. The caller's pointer still holds the freed
			// address and must not be used again.
			channelC = (C.ChannelC*)0;
		}

		public override AvgStdCalc initAvgStdCalc<TResult>()
		{
			// Color channels with more than one byte per pixel are refused. Otherwise the
			// calculator is given this channel's valid range and ignore values.
			if (id == C.ChannelId.Color && bytesPerPixel > 1) throw new Exception("We choose to not support averaging of color channels");
			return new AvgStdCalc<TPix, TResult>(validRange, valuesToIgnore);
		}

		public override void addTo(AvgStdCalc avgStdCalc)
		{
			// The cast succeeds only for a calculator created with the same TPix and TResult
			// double; any other calculator throws InvalidCastException.
			AvgStdCalc<TPix, double> asc = (AvgStdCalc<TPix, double>)avgStdCalc;

			asc.add(this);
		}
	}//Channel<TPix>
}//ns
