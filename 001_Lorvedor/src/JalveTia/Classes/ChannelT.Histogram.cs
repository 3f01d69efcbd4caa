/*
 * Renders a channel's samples into row-major int pixel buffers for two diagrams. calcHistogramm
 * sorts the samples into ordered bins inside one type-specific branch. It adds bars for each
 * ignored value and for samples below or above the display range, scales the bar heights, and
 * returns the image along with a per-column HistoData array; the ref xRes goes in as the requested
 * bin count and comes back as the actual image width. calcBars draws one column per sample in data
 * order, with height and color set by where the sample lies in the display range. Both pick their
 * branch from the runtime element type of data_, and both draw bars the same way: background
 * 0x00ffffff above, one black cap pixel, palette color below.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace JalveTia.Classes {
    public partial class Channel<TPix> : Channel where TPix : struct {

        /// <summary>
        /// Builds the histogram image. It returns null for a color channel, when either channel
        /// dimension or either requested resolution is below 2, when no sample falls inside
        /// minMaxRange, or when memory runs out; in each of these cases histoDatas is null.
        /// </summary>
        public override int[]? calcHistogramm(Enums.ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids, out HistoData[]? histoDatas, ref int xRes, int yRes) {
            // Assigned first so that every early return, including the OutOfMemoryException path,
            // leaves the out value at null.
            histoDatas = null;
            try {
                if( id == C.ChannelId.Color || this.xRes < 2 || this.yRes < 2 || xRes < 2 || yRes < 2)
                    return null;

                HistoData[]? histoDats = null;

                // Samples outside minMaxRange are not binned; they are only counted here and later
                // drawn as one underflow bar and one overflow bar.
                int countTooSmall = 0, countTooBig = 0;
                // One counter per entry of valuesToIgnore, indexed by the non-negative result of
                // isValid.
                var countsIgnored = new int[valuesToIgnore.Length];
                for(int k = 0; k < valuesToIgnore.Length; k++)
                    countsIgnored[k] = 0;

                // A branch runs only when data_, minMaxRange, validRange and valuesToIgnore all
                // share one element type. Any other type, or a mismatch among them, reaches the
                // NotSupportedException below, which the OutOfMemoryException handler does not
                // catch.
                if(data_ is ushort[] ushts && minMaxRange is MinMaxRange<ushort> mnmxRngTPx && validRange is MinMaxRange<ushort> vldRngTPx && valuesToIgnore is ushort[] valstoIngr) {
                    // SortedDictionary keeps the bins ordered by index, so Values comes out in
                    // ascending sample order; a bin that receives no sample never gets an entry
                    // and so gets no bar.
                    var counts = new SortedDictionary<int, HistoData<ushort>>();
                    foreach(ushort x in ushts) {
                        // A non-negative result is checked before the range tests, so a sample
                        // matching valuesToIgnore is never binned, even if it lies inside
                        // minMaxRange.
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngTPx, valstoIngr);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngTPx.min) ++countTooSmall;
                        else if(x > mnmxRngTPx.max) ++countTooBig;
                        else {
                            // The bin index scales the offset from min by the requested
                            // resolution. Example: min 0, amplitude 1000, xRes 100 and x 537 give
                            // 537*100/1000 = 53.
                            int mapped = (int)((x - mnmxRngTPx.min) * xRes / mnmxRngTPx.amplitude);
                            // The first sample of a bin creates its entry with min and max set to
                            // that sample, and later samples widen them, so each bin records the
                            // real extent of the values it holds rather than its nominal width.
                            if(!counts.TryGetValue(mapped, out HistoData<ushort> histo))
                                counts.Add(mapped, histo = new HistoData<ushort>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is short[] shrts && minMaxRange is MinMaxRange<short> mnmxRngTPx_ && validRange is MinMaxRange<short> vldRngTPx_ && valuesToIgnore is short[] valstoIngr_) {
                    // In this branch the bin key is short, so the computed index is narrowed to
                    // short.
                    var counts = new SortedDictionary<short, HistoData<short>>();
                    foreach(short x in shrts) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngTPx_, valstoIngr_);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngTPx_.min) ++countTooSmall;
                        else if(x > mnmxRngTPx_.max) ++countTooBig;
                        else {
                            short mapped = (short)((x - mnmxRngTPx_.min) * xRes / mnmxRngTPx_.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<short> histo))
                                counts.Add(mapped, histo = new HistoData<short>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is byte[] bytes && minMaxRange is MinMaxRange<byte> mnmxRngByte && validRange is MinMaxRange<byte> vldRngByte && valuesToIgnore is byte[] valstoIngr_2) {
                    // byte operands are promoted to int, so the offset times xRes is computed in
                    // int.
                    var counts = new SortedDictionary<int, HistoData<byte>>();
                    foreach(byte x in bytes) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngByte, valstoIngr_2);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngByte.min) ++countTooSmall;
                        else if(x > mnmxRngByte.max) ++countTooBig;
                        else {
                            int mapped = (int)((x - mnmxRngByte.min) * xRes / mnmxRngByte.amplitude);
                            if(!counts.TryGetValue(mapped, out var histo))
                                counts.Add(mapped, histo = new HistoData<byte>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is int[] ints && minMaxRange is MinMaxRange<int> mnmxRngInt && validRange is MinMaxRange<int> vldRngInt && valuesToIgnore is int[] valstoIngr_3) {
                    var counts = new SortedDictionary<int, HistoData<int>>();
                    foreach(int x in ints) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngInt, valstoIngr_3);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngInt.min) ++countTooSmall;
                        else if(x > mnmxRngInt.max) ++countTooBig;
                        else {
                            int mapped = (int) ((x - mnmxRngInt.min) * xRes / mnmxRngInt.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<int> histo))
                                counts.Add(mapped, histo = new HistoData<int>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is float[] floats && minMaxRange is MinMaxRange<float> mnmxRngFloat && validRange is MinMaxRange<float> vldRngFloat && valuesToIgnore is float[] valstoIngr_4) {
                    var counts = new SortedDictionary<int, HistoData<float>>();
                    foreach(float x in floats) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngFloat, valstoIngr_4);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngFloat.min) ++countTooSmall;
                        else if(x > mnmxRngFloat.max) ++countTooBig;
                        else {
                            // For float and double the int cast truncates the index toward zero; x
                            // is at least min here, so the offset is never negative.
                            int mapped = (int)((x - mnmxRngFloat.min) * xRes / mnmxRngFloat.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<float> histo))
                                counts.Add(mapped, histo = new HistoData<float>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is double[] dbls && minMaxRange is MinMaxRange<double> mnmxRngDbl && validRange is MinMaxRange<double> vldRngDbl && valuesToIgnore is double[] valstoIngr_5) {
                    var counts = new SortedDictionary<int, HistoData<double>>();
                    foreach(double x in dbls) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngDbl, valstoIngr_5);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngDbl.min) ++countTooSmall;
                        else if(x > mnmxRngDbl.max) ++countTooBig;
                        else {
                            int mapped = (int)((x - mnmxRngDbl.min) * xRes / mnmxRngDbl.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<double> histo))
                                counts.Add(mapped, histo = new HistoData<double>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is sbyte[] sbytes && minMaxRange is MinMaxRange<sbyte> mnmxRngSByte && validRange is MinMaxRange<sbyte> vldRngSByte && valuesToIgnore is sbyte[] valstoIngr_6) {
                    var counts = new SortedDictionary<int, HistoData<sbyte>>();
                    foreach(sbyte x in sbytes) {
                        int xIdx = StaticClasses.Pix.isValid(x, vldRngSByte, valstoIngr_6);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngSByte.min) ++countTooSmall;
                        else if(x > mnmxRngSByte.max) ++countTooBig;
                        else {
                            // sbyte values are promoted to int before subtracting, so a negative
                            // min still gives a non-negative offset.
                            int mapped = (int)((x - mnmxRngSByte.min) * xRes / mnmxRngSByte.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<sbyte> histo))
                                counts.Add(mapped, histo = new HistoData<sbyte>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else if(data_ is uint[] uints && minMaxRange is MinMaxRange<uint> mnmxRngUInt && validRange is MinMaxRange<uint> vldRngUInt && valuesToIgnore is uint[] valstoIngr_7) {
                    var counts = new SortedDictionary<long, HistoData<uint>>();
                    foreach(uint x in uints) {
                        var xIdx = StaticClasses.Pix.isValid(x, vldRngUInt, valstoIngr_7);
                        if(xIdx >= 0)
                            countsIgnored[xIdx]++;
                        else if(x < mnmxRngUInt.min) ++countTooSmall;
                        else if(x > mnmxRngUInt.max) ++countTooBig;
                        else {
                            // x is at least min here, so the uint subtraction does not wrap.
                            // Widening to long before multiplying keeps offset times xRes from
                            // overflowing 32 bits.
                            var mapped = (long)((long)(x - mnmxRngUInt.min) * xRes / mnmxRngUInt.amplitude);
                            if(!counts.TryGetValue(mapped, out HistoData<uint> histo))
                                counts.Add(mapped, histo = new HistoData<uint>(x, x, 0));
                            ++histo.count;
                            if(x < histo.min) histo.min = x;
                            if(x > histo.max) histo.max = x;
                        }
                    }
                    histoDats = counts.Values.ToArray();
                } else
                    throw new NotSupportedException("Channel: " + ZalneDex.Utils.myname() + "!");

                // With no in-range sample there are no bins, and the method returns null even when
                // the ignored or out-of-range counts are non-zero.
                if(histoDats.Length == 0) return null;

                // One entry per ignored value, in valuesToIgnore order, holding that value as both
                // min and max together with its count.
                var hslst = new List<HistoData>();
                for(int i = 0; i < valuesToIgnore.Length; i++)
                    hslst.Add(new HistoData<TPix>(valuesToIgnore[i], valuesToIgnore[i], countsIgnored[i]));

                var dists = new List<HistoData>();
                // The underflow bar runs from Pix.minValue<TPix>() up to the lowest binned sample
                // minus Pix.epsilon<TPix>(), so it does not overlap the first bin. It is added
                // only when some sample was below minMaxRange.min.
                if(countTooSmall > 0) dists.Add(new HistoData<TPix>(StaticClasses.Pix.minValue<TPix>(), StaticClasses.Pix.subt(((HistoData<TPix>)histoDats[0]).min, StaticClasses.Pix.epsilon<TPix>()), countTooSmall));
                dists.AddRange(histoDats);
                // The overflow bar starts epsilon above the highest binned sample; dists.Last() is
                // still the last real bin here, because the overflow entry is appended after it.
                if(countTooBig > 0) dists.Add(new HistoData<TPix>(StaticClasses.Pix.add(((HistoData<TPix>)dists.Last()).max, StaticClasses.Pix.epsilon<TPix>()), StaticClasses.Pix.maxValue<TPix>(), countTooBig));
                // dbleMax is the highest count per unit of value width among all data bars.
                // Dividing by amplitude keeps the wide underflow and overflow bars from towering
                // over narrow bins.
                double dbleMax = 0; // per pix
                foreach(var h in dists)
                    if(h.count / h.amplitude<double>() > dbleMax) dbleMax = h.count / h.amplitude<double>();

                // Default is resolved to the standard palette for this channel id before any bar
                // is colored.
                if(colorPalette == Enums.ColorPalette.Default)
                    colorPalette = StaticClasses.Helper.getStdColorPalette(id);

                // colors is indexed by reason through reasonsToIgnore_, which runs parallel to
                // valuesToIgnore.
                int[] colors = StaticClasses.Invalidation.getColors(colorMapOfInvalids);
                // Counts the columns for ignored values, plus one blank separator column that
                // exists only when there is at least one ignored value.
                int xInvalids = valuesToIgnore.Length + (valuesToIgnore.Length > 0 ? 1 : 0);
                // The ref xRes is overwritten with the true image width: one column per ignored
                // value, the separator, and one per data bar. Example: 2 ignored values, an
                // underflow bar, 40 bins and no overflow give 3 + 41 = 44.
                xRes = xInvalids + dists.Count;

                // The buffer is row-major: pixel (x, y) sits at x + y * xRes with y = 0 at the
                // top, so bars grow upward from the bottom row.
                int[] pixs = new int[xRes * yRes];
                for(int x = 0; x < hslst.Count; x++) {
                    // Ignored bars are scaled against the channel's total pixel count rather than
                    // dbleMax, so their height shows their share of all samples. Example: yRes
                    // 100, a 200x100 channel and count 5000 give 100*5000/20000 = 25 rows.
                    int cnt = yRes * hslst[x].count / (this.xRes * this.yRes);
                    int color = colors[(int)reasonsToIgnore_[x]];
                    // Rows above the bar get 0x00ffffff, white with a zero top byte; in the
                    // example that is rows 0 to 74.
                    for(int y = 0; y < yRes - cnt; y++)
                        pixs[x + y * xRes] = 0x00ffffff;
                    if(cnt > 0) {
                        // The topmost bar row is drawn black as an outline, so a 25-row bar has a
                        // black row 75 and colored rows 76 to 99, and a one-row bar shows only the
                        // black pixel.
                        pixs[x + (yRes - cnt) * xRes] = 0;
                        for(int y = yRes - cnt + 1; y < yRes; y++)
                            pixs[x + y * xRes] = color;
                    }
                }
                // The separator column, at index xInvalids - 1, is filled with background over
                // every row.
                if(hslst.Count > 0)
                    for(int y = 0; y < yRes; y++)
                        pixs[hslst.Count + y * xRes] = 0x00ffffff;
                for(int x = 0; x < dists.Count; x++) {
                    // Data bars are scaled so the densest bar reaches the full height yRes,
                    // putting its black cap in row 0; other bars are rounded to the nearest row.
                    int cnt = (int)Math.Round(yRes * (dists[x].count / dists[x].amplitude<double>()) / dbleMax);
                    // A bar's color comes from the average value of its bin, placed on a 0 to 255
                    // scale across minMaxRange and passed through the palette.
                    int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)(((double)dists[x].avg<double>() - minMaxRange.getMin<double>()) * 255 / minMaxRange.amplitude));
                    for(int y = 0; y < yRes - cnt; y++)
                        pixs[xInvalids + x + y * xRes] = 0x00ffffff;
                    if(cnt > 0) {
                        pixs[xInvalids + x + (yRes - cnt) * xRes] = 0;
                        for(int y = yRes - cnt + 1; y < yRes; y++)
                            pixs[xInvalids + x + y * xRes] = color;
                    }
                }

                // histoDatas has the same length as the new xRes, so column i of the image is
                // described by histoDatas[i]; the separator's slot at index xInvalids - 1 receives
                // no entry and stays null.
                histoDatas = new HistoData[xInvalids + dists.Count];
                hslst.CopyTo(histoDatas, 0);
                if(xInvalids > 0) histoDatas[xInvalids] = null;
                dists.CopyTo(histoDatas, xInvalids);

                return pixs;
            } catch(OutOfMemoryException) { return null; }
        }

        /// <summary>
        /// Draws one column per sample, so the out xRes is the channel's pixel count and the image
        /// is xRes by yRes. A color channel gives null with xRes 0, and a null minMaxRange is
        /// replaced by initMinMaxRange().
        /// </summary>
        public override int[]? calcBars(Enums.ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids, out int xRes, int yRes) {
            xRes = 0;
            if(id == C.ChannelId.Color) return null;
            if(minMaxRange == null) minMaxRange = initMinMaxRange();
            xRes = this.xRes * this.yRes;
            int[] clrs = StaticClasses.Invalidation.getColors(colorMapOfInvalids);
            // Memory grows as the channel's pixel count times yRes; unlike calcHistogramm, this
            // method does not catch OutOfMemoryException.
            int[] pixs = new int[xRes * yRes];
            // x is the column index, counting samples in data order; it advances for valid and
            // ignored samples alike, so the columns stay aligned with data_.
            int x = 0;
            if(data_ is ushort[] ushts && minMaxRange is MinMaxRange<ushort> mnmxRngTPx && validRange is MinMaxRange<ushort> vldRngTPx && valuesToIgnore is ushort[] valstoIngr) {
                foreach(ushort v in ushts) {
                    // A negative result means the sample is drawn as a value bar, and a
                    // non-negative one picks the entry of valuesToIgnore it matched.
                    int idx = StaticClasses.Pix.isValid(v, vldRngTPx, valstoIngr);
                    if(idx < 0) {
                        // Bar height is the sample's position in minMaxRange scaled to yRes.
                        // Example: yRes 64, min 0, amplitude 1000 and v 500 give 32, so rows 0 to
                        // 31 are white, row 32 is black and rows 33 to 63 are colored.
                        int y = (int)(yRes * (v - mnmxRngTPx.min) / mnmxRngTPx.amplitude);
                        // The clamp keeps samples outside the range drawable: those above are
                        // capped at yRes - 1, and those below become 0, which leaves the whole
                        // column white with no cap.
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngTPx.min) * 255 / mnmxRngTPx.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        // An ignored sample fills its whole column with the color for its reason.
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is short[] shrts && minMaxRange is MinMaxRange<short> mnmxRngTPx_ && validRange is MinMaxRange<short> vldRngTPx_ && valuesToIgnore is short[] valstoIngr_) {
                foreach(short v in shrts) {
                    int idx = StaticClasses.Pix.isValid(v, vldRngTPx_, valstoIngr_);
                    if(idx < 0) {
                        // short operands are promoted to int, so a negative min does not make the
                        // offset wrap.
                        int y = (int)(yRes * (v - mnmxRngTPx_.min) / mnmxRngTPx_.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngTPx_.min) * 255 / mnmxRngTPx_.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is byte[] bytes && minMaxRange is MinMaxRange<byte> mnmxRngByte && validRange is MinMaxRange<byte> vldRngByte && valuesToIgnore is byte[] valstoIngr_2) {
                foreach(byte v in bytes) {
                    int idx = StaticClasses.Pix.isValid(v, vldRngByte, valstoIngr_2);
                    if(idx < 0) {
                        int y = (int)(yRes * (v - mnmxRngByte.min) / mnmxRngByte.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngByte.min) * 255 / mnmxRngByte.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is int[] ints && minMaxRange is MinMaxRange<int> mnmxRngInt && validRange is MinMaxRange<int> vldRngInt && valuesToIgnore is int[] valstoIngr_3) {
                foreach(int v in ints) {
                    var idx = StaticClasses.Pix.isValid(v, vldRngInt, valstoIngr_3);
                    if(idx < 0) {
                        int y = (int) (yRes * (v - mnmxRngInt.min) / mnmxRngInt.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        // Converting v to double before subtracting keeps (v - min) * 255 from
                        // overflowing int when the range is wide.
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int) (((double)v - mnmxRngInt.min) * 255 / mnmxRngInt.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int) reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is float[] floats && minMaxRange is MinMaxRange<float> mnmxRngFloat && validRange is MinMaxRange<float> vldRngFloat && valuesToIgnore is float[] valstoIngr_4) {
                foreach(float v in floats) {
                    var idx = StaticClasses.Pix.isValid(v, vldRngFloat, valstoIngr_4);
                    if(idx < 0) {
                        int y = (int)(yRes * (v - mnmxRngFloat.min) / mnmxRngFloat.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngFloat.min) * 255 / mnmxRngFloat.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is double[] dbls && minMaxRange is MinMaxRange<double> mnmxRngDbl && validRange is MinMaxRange<double> vldRngDbl && valuesToIgnore is double[] valstoIngr_5) {
                foreach(double v in dbls) {
                    var idx = StaticClasses.Pix.isValid(v, vldRngDbl, valstoIngr_5);
                    if(idx < 0) {
                        int y = (int)(yRes * (v - mnmxRngDbl.min) / mnmxRngDbl.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngDbl.min) * 255 / mnmxRngDbl.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is sbyte[] sbytes && minMaxRange is MinMaxRange<sbyte> mnmxRngSByte && validRange is MinMaxRange<sbyte> vldRngSByte && valuesToIgnore is sbyte[] valstoIngr_6) {
                foreach(sbyte v in sbytes) {
                    var idx = StaticClasses.Pix.isValid(v, vldRngSByte, valstoIngr_6);
                    if(idx < 0) {
                        int y = (int)(yRes * (v - mnmxRngSByte.min) / mnmxRngSByte.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int)((v - mnmxRngSByte.min) * 255 / mnmxRngSByte.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else if(data_ is uint[] uints && minMaxRange is MinMaxRange<uint> mnmxRngUInt && validRange is MinMaxRange<uint> vldRngUInt && valuesToIgnore is uint[] valstoIngr_7) {
                foreach(uint v in uints) {
                    var idx = StaticClasses.Pix.isValid(v, vldRngUInt, valstoIngr_7);
                    if(idx < 0) {
                        int y = (int)(yRes * (long)(v - mnmxRngUInt.min) / mnmxRngUInt.amplitude);
                        y = Math.Max(0, Math.Min(yRes - 1, y));
                        // The same double conversion is used for uint, so a sample below min gives
                        // a negative offset instead of wrapping around.
                        int color = StaticClasses.Helper.pixToRgb24(colorPalette, (int) (((double)v - mnmxRngUInt.min) * 255 / mnmxRngUInt.amplitude));
                        for(int yy = 0; yy < yRes - y; yy++)
                            pixs[x + yy * xRes] = 0x00ffffff;
                        if(y > 0) {
                            pixs[x + (yRes - y) * xRes] = 0;
                            for(int yy = yRes - y + 1; yy < yRes; yy++)
                                pixs[x + yy * xRes] = color;
                        }
                    } else {
                        int c = clrs[(int)reasonsToIgnore_[idx]];
                        for(int yy = 0; yy < yRes; yy++)
                            pixs[x + yy * xRes] = c;
                    }
                    x++;
                }
            } else
                throw new NotSupportedException(string.Format("Channel: calcBars! {0}", pxType));
            // Reached only when a branch matched; any other element type, or an element type
            // mismatch among the members, throws NotSupportedException naming pxType.
            return pixs;
        }
    }
}
