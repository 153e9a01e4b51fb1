using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Comma separated value parser/writer.
    /// </summary>
    /// <remarks>
    /// This class provides methods for reading and writing CSV files with proper escaping and quoting.
    /// The CSV format supports:
    /// <list type="bullet">
    /// <item><description>Quoted fields containing commas, newlines, or quotes</description></item>
    /// <item><description>Escaped quotes within quoted fields (doubled quotes)</description></item>
    /// <item><description>Custom delimiters</description></item>
    /// </list>
    /// </remarks>
    public static class Csv
    {
        /// <summary>
        /// Writes a single line of CSV columns to a text writer.
        /// </summary>
        /// <param name="writer">The text writer to write to.</param>
        /// <param name="columns">The columns to write.</param>
        /// <param name="delimiter">The column delimiter.</param>
        /// <remarks>
        /// This method properly escapes values containing the delimiter, quotes, or newlines.
        /// </remarks>
        public static void WriteCsvColumns(TextWriter writer, string[] columns, char delimiter)
        {
            for (int columnIndex = 0; columnIndex < columns.Length; columnIndex++)
            {
                // A null column writes nothing, so it reads back as an empty string, the same as
                // "".
                if (columns[columnIndex] != null)
                    WriteCsvValue(writer, columns[columnIndex], delimiter);
                if (columnIndex < columns.Length - 1)
                    writer.Write(delimiter);
            }

            // Rows always end with CRLF, whatever the platform's newline.
            writer.Write("\r\n");
        }

        /// <summary>
        /// Writes a CSV value with proper escaping.
        /// </summary>
        private static void WriteCsvValue(TextWriter writer, string value, char delimiter)
        {
            // Only values containing the delimiter, a quote, CR or LF are quoted. For example, a"b
            // becomes "a""b" and a,b becomes "a,b".
            if (value.IndexOfAny(new[] { delimiter, '"', '\r', '\n' }) != -1)
            {
                writer.Write("\"");
                if (value.IndexOf('"') != -1)
                    writer.Write(value.Replace("\"", "\"\""));
                else
                    writer.Write(value);

                writer.Write("\"");
            }
            else
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Creates a CSV string from a collection of lines.
        /// </summary>
        /// <param name="lines">The lines to convert to CSV format.</param>
        /// <returns>A CSV-formatted string.</returns>
        public static string CreateCsv(IEnumerable<string[]> lines)
        {
            var output = new System.Text.StringBuilder();
            foreach (var columns in lines)
            {
                for (int columnIndex = 0; columnIndex < columns.Length; columnIndex++)
                {
                    if (columns[columnIndex] != null)
                        AppendCsvValue(output, columns[columnIndex]);
                    if (columnIndex < columns.Length - 1)
                        output.Append(',');
                }

                output.Append("\r\n");
            }

            return output.ToString();
        }

        /// <summary>
        /// Appends a CSV value to a string builder with proper escaping.
        /// </summary>
        private static void AppendCsvValue(System.Text.StringBuilder text, string value)
        {
            // CreateCsv always uses a comma, so only the comma triggers quoting here.
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) != -1)
            {
                text.Append("\"");
                if (value.IndexOf('"') != -1)
                    text.Append(value.Replace("\"", "\"\""));
                else
                    text.Append(value);

                text.Append("\"");
            }
            else
            {
                text.Append(value);
            }
        }

        /// <summary>
        /// Parses CSV content from a string.
        /// </summary>
        /// <param name="csv">The CSV content to parse.</param>
        /// <returns>An enumerable of string arrays, where each array represents a line's columns.</returns>
        public static IEnumerable<string[]> ParseCsv(string csv) => ParseCsv(csv, ',');

        /// <summary>
        /// Parses CSV content from a string with a custom delimiter.
        /// </summary>
        /// <param name="csv">The CSV content to parse.</param>
        /// <param name="delimiter">The column delimiter.</param>
        /// <returns>An enumerable of string arrays, where each array represents a line's columns.</returns>
        public static IEnumerable<string[]> ParseCsv(string csv, char delimiter)
        {
            var lines = new List<string[]>();
            // The list travels to the callback as state[0]. Parsing always runs eagerly, so the
            // whole text is held in memory.
            ParseCsvEx(csv, AddToLines, delimiter, true, new object[] { lines });
            return lines;
        }

        /// <summary>
        /// Helper method for ParseCsv that adds parsed data to the lines collection.
        /// </summary>
        private static void AddToLines(List<string> data, object[]? state)
        {
            // Precondition: state[0] is the List<string[]> passed in by ParseCsv. ToArray copies
            // the row because the parser reuses the list.
            var lines = (List<string[]>)state![0];
            lines.Add(data.ToArray());
        }

        /// <summary>
        /// Parses CSV content from a string with a callback for each line.
        /// </summary>
        /// <param name="csv">The CSV content to parse.</param>
        /// <param name="processData">A callback to invoke for each parsed line.</param>
        /// <param name="state">Optional state to pass to the callback.</param>
        /// <remarks>Uses the comma as a delimiter.</remarks>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, object[]? state)
            => ParseCsvEx(csv, processData, ',', true, state);

        /// <summary>
        /// Parses CSV content from a string with a callback for each line and custom settings.
        /// </summary>
        /// <param name="csv">The CSV content to parse.</param>
        /// <param name="processData">A callback to invoke for each parsed line.</param>
        /// <param name="delimiter">The column delimiter.</param>
        /// <param name="acceptQuotes">Whether to accept quoted fields.</param>
        /// <param name="state">Optional state to pass to the callback.</param>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, char delimiter, bool acceptQuotes, object[]? state)
        {
            var line = new List<string>();
            bool pendingValue = false;

            int pointer = 0;

            while (pointer < csv.Length)
            {
                if (csv[pointer] == '"' && acceptQuotes)
                {
                    int closingQuotePosition = FindClosingQuotePosition(csv, '"', pointer + 1);
                    if (closingQuotePosition != -1)
                    {
                        // Doubled quotes inside the field become single quotes, so "a""b" yields
                        // a"b. Line breaks inside the quotes are kept.
                        var value = csv.Substring(pointer + 1, closingQuotePosition - pointer - 1).Replace("\"\"", "\"");
                        line.Add(value);
                        // After a closing quote, any text up to the next delimiter or line break
                        // is skipped and dropped. When neither follows, int.MaxValue ends the
                        // loop.
                        pointer = csv.IndexOfAny(new[] { '\r', '\n', delimiter }, closingQuotePosition + 1);
                        if (pointer == -1)
                            pointer = int.MaxValue;
                        if (pointer < csv.Length && csv[pointer] == delimiter)
                        {
                            pointer++;
                            pendingValue = true;
                        }
                        else pendingValue = false;
                    }
                    else
                    {
                        // An unterminated quote stops parsing. The row being built is not
                        // delivered, but earlier rows already were.
                        return;
                    }
                }
                else if (csv[pointer] == '\r' || csv[pointer] == '\n')
                {
                    // CRLF counts as one row break, so "a\r\nb" gives two rows, not three.
                    if (csv[pointer] == '\r' && csv.Length > pointer + 1 && csv[pointer + 1] == '\n')
                        pointer += 2;
                    else
                        pointer++;

                    // pendingValue means the last field ended with a delimiter, so "a,\n" yields
                    // ["a", ""] rather than ["a"].
                    if (pendingValue)
                        line.Add(string.Empty);

                    processData(line, state);
                    // The same list is cleared and reused for every row, so a callback that keeps
                    // rows must copy the list, as AddToLines does.
                    line.Clear();
                    pendingValue = false;
                }
                else if (csv[pointer] == '\0')
                {
                    // A NUL character ends parsing. The fields collected so far are still
                    // delivered by the code after the loop.
                    break;
                }
                else
                {
                    int commaPosition = csv.IndexOfAny(new[] { '\r', '\n', delimiter }, pointer);
                    // This must be read before commaPosition is replaced by csv.Length, because
                    // indexing at -1 would throw.
                    pendingValue = commaPosition != -1 && csv[commaPosition] == delimiter;
                    if (commaPosition == -1)
                        commaPosition = csv.Length;

                    // Unquoted fields are taken verbatim, with no trimming of spaces.
                    var value = csv.Substring(pointer, commaPosition - pointer);
                    line.Add(value);

                    // Text that ends without a line break delivers its last row after the loop.
                    if (commaPosition == csv.Length)
                    {
                        break;
                    }

                    // A CRLF leaves the pointer on the '\n' and a lone CR or LF leaves it on the
                    // break itself, so the line-break branch below always finishes the row exactly
                    // once.
                    if (csv[commaPosition] == '\r' && csv.Length > commaPosition + 1 && csv[commaPosition + 1] == '\n')
                        pointer = commaPosition + 1;
                    else if (csv[commaPosition] == delimiter)
                        pointer = commaPosition + 1;
                    else
                        pointer = commaPosition;
                }
            }

            // A trailing delimiter at the very end of the text, as in "a,b,", still yields a final
            // empty field.
            if (pendingValue && line.Count != 0)
                line.Add(string.Empty);

            if (line.Count != 0)
                processData(line, state);
        }

        /// <summary>
        /// Parses CSV content from a text stream.
        /// </summary>
        /// <param name="reader">The text reader containing the CSV content.</param>
        /// <returns>An enumerable of string arrays, where each array represents a line's columns.</returns>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader)
            => ParseCsvStream(reader, ',');

        /// <summary>
        /// Parses CSV content from a text stream with a custom delimiter.
        /// </summary>
        /// <param name="reader">The text reader containing the CSV content.</param>
        /// <param name="delimiter">The column delimiter.</param>
        /// <returns>An enumerable of string arrays, where each array represents a line's columns.</returns>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter)
            => ParseCsvStream(reader, delimiter, '"');

        /// <summary>
        /// Parses CSV content from a text stream with custom delimiter and quote character.
        /// </summary>
        /// <param name="reader">The text reader containing the CSV content.</param>
        /// <param name="delimiter">The column delimiter.</param>
        /// <param name="quoteCharacter">The quote character to use (use '\uFFFF' to disable quoting).</param>
        /// <returns>An enumerable of string arrays, where each array represents a line's columns.</returns>
        /// <remarks>This method supports multi-line quoted fields.</remarks>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter, char quoteCharacter)
        {
            var columns = new List<string>();
            // Peek returns -1 only at end of input, so ReadLine cannot return null inside the
            // loop.
            while (reader.Peek() != -1)
            {
                // ReadLine strips CRLF, LF or CR, so quoted fields that span lines are rebuilt
                // below.
                var line = reader.ReadLine()!;
                bool pendingValue = false;

                int pointer = 0;

                while (pointer < line.Length)
                {
                    if (quoteCharacter != '\uFFFF' && line[pointer] == quoteCharacter)
                    {
                        int closingQuotePosition = FindClosingQuotePosition(line, quoteCharacter, pointer + 1);
                        if (closingQuotePosition != -1)
                        {
                            var value = line.Substring(pointer + 1, closingQuotePosition - pointer - 1).Replace(new string(quoteCharacter, 2), quoteCharacter.ToString());
                            columns.Add(value);
                            // Text between the closing quote and the next delimiter is dropped.
                            int commaPosition = line.IndexOf(delimiter, closingQuotePosition + 1);
                            pendingValue = commaPosition != -1;
                            pointer = pendingValue ? commaPosition + 1 : line.Length;
                        }
                        else
                        {
                            var value = new System.Text.StringBuilder();
                            // AppendLine restores the line break that ReadLine removed, using
                            // Environment.NewLine, so a multi-line value may differ from the
                            // source's breaks.
                            value.AppendLine(line.Substring(pointer + 1));
                            while (reader.Peek() != -1)
                            {
                                line = reader.ReadLine()!;
                                // The search on a continuation line starts at 0, because the
                                // opening quote was on an earlier line.
                                closingQuotePosition = FindClosingQuotePosition(line, quoteCharacter, 0);
                                if (closingQuotePosition != -1)
                                {
                                    // Text before the closing quote on the final line is added
                                    // without a trailing newline.
                                    value.Append(line.Substring(0, closingQuotePosition));
                                    int commaPosition = line.IndexOf(delimiter, closingQuotePosition);
                                    pendingValue = commaPosition != -1;
                                    pointer = pendingValue ? commaPosition + 1 : line.Length;
                                    break;
                                }
                                value.AppendLine(line);
                            }
                            if (closingQuotePosition == -1)
                                pointer = line.Length;
                            // If the stream ends before a closing quote, the text gathered so far
                            // is still returned as the field.
                            columns.Add(value.ToString().Replace(new string(quoteCharacter, 2), quoteCharacter.ToString()));
                        }
                    }
                    else if (line[pointer] == '\0')
                    {
                        break;
                    }
                    else
                    {
                        int commaPosition = line.IndexOf(delimiter, pointer);
                        pendingValue = commaPosition != -1;
                        columns.Add(pendingValue ? line.Substring(pointer, commaPosition - pointer) : line.Substring(pointer));
                        pointer = pendingValue ? commaPosition + 1 : line.Length;
                    }
                }


                // A trailing delimiter yields a final empty field. A blank line yields no row at
                // all.
                if (pendingValue && columns.Count != 0)
                    columns.Add(string.Empty);

                if (columns.Count != 0)
                {
                    // ToArray copies the row before the shared list is cleared, so the caller's
                    // arrays are unaffected.
                    yield return columns.ToArray();
                    columns.Clear();
                }
            }

            if (columns.Count != 0)
                yield return columns.ToArray();
        }

        /// <summary>
        /// Finds the position of a closing quote in a string.
        /// </summary>
        /// <remarks>
        /// Handling doubled quotes like this: """ "Great Show!"", said Fonzie.
        /// </remarks>
        private static int FindClosingQuotePosition(string input, char quoteCharacter, int start)
        {
            // start is the index just after the opening quote, or 0 on a continuation line.
            int position = start;
            while (position < input.Length)
            {
                position = input.IndexOf(quoteCharacter, position);
                if (position == -1)
                    return -1;
                // A doubled quote is an escaped quote, so the search skips both characters. In
                // "a""b" after an opening quote, the pair at 1–2 is skipped and the quote at 4 is
                // returned.
                if (input.Length > position + 1 && input[position + 1] == quoteCharacter)
                    position += 2;
                else
                    return position;
            }
            // -1 means no closing quote was found in this string, and callers treat the field as
            // unterminated.
            return -1;
        }

        /// <summary>
        /// Represents a callback for processing parsed CSV lines.
        /// </summary>
        public delegate void ProcessDataDelegate(List<string> data, object[]? state);
    }
}
