using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A library of helpers for interopability with Comma Separated Value files (either via files or streams).
    /// </summary>
    public static class Csv
    {
        /// <summary>
        /// Writes a collection of values formatted in a single CSV line to the specified TextWriter.
        /// </summary>
        /// <param name="writer">The target TextWriter to write to.</param>
        /// <param name="columns">Collection of values to be written as a single CSV line.</param>
        /// <param name="delimiter">The delimiter to use as the field delimiter.</param>
        /// <remarks>Can throw IOException.</remarks>
        public static void WriteCsvColumns(TextWriter writer, string[] columns, char delimiter)
        {
            // Each column is written in order; a null entry writes nothing but still gets its
            // delimiter, so the column count of the line is kept.
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] != null) // Null means skip column
                    WriteCsvValue(writer, columns[i], delimiter);
                // The delimiter goes between columns only, never after the last one, so three
                // columns give exactly two delimiters.
                if (i < columns.Length - 1)
                {
                    writer.Write(delimiter);
                }
            }
            // Lines always end with CR LF, whatever the platform's newline is.
            writer.Write("\r\n");
        }

        /// <summary>
        /// Quotes the value only when it holds the delimiter, a quote, CR or LF. An empty string is
        /// written as nothing at all, so it reads back the same as a null column.
        /// </summary>
        private static void WriteCsvValue(TextWriter writer, string value, char delimiter)
        {
            // Need quotes if contains comma, or quote character, or CR, or LF.
            if (value.IndexOfAny(new char[] { delimiter, '"', '\r', '\n' }) != -1)
            {
                writer.Write('\"');
                // Embedded quotes are doubled, so a"b is written as "a""b".
                if (value.IndexOf('\"') != -1)
                    writer.Write(value.Replace("\"", "\"\""));
                else
                    writer.Write(value);
                writer.Write('\"');
            }
            else
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Creates a new string containing CSV values.
        /// </summary>
        /// <param name="lines">A collection of lines, each containing a collection of values to be written as a single CSV line.</param>
        /// <returns>A string containing CSV values.</returns>
        public static string CreateCsv(IEnumerable<string[]> lines)
        {
            // Same rules as WriteCsvColumns, but the delimiter is always a comma and the result is
            // built in memory.
            StringBuilder text = new StringBuilder();
            foreach (string[] line in lines)
            {
                for (int i = 0; i < line.Length; i++)
                {
                    // A null field leaves the field empty but keeps its comma, so the column
                    // positions that follow do not shift.
                    if (line[i] != null) // Null means skip field.
                        AppendCsvValue(text, line[i]);
                    if (i < line.Length - 1)
                    {
                        text.Append(',');
                    }
                }
                text.Append("\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// The comma version of WriteCsvValue; the two must quote in the same way so their output
        /// parses alike.
        /// </summary>
        static void AppendCsvValue(StringBuilder text, string value)
        {
            // Need quotes if contains the column delimiter, or quote character, or CR, or LF.
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) != -1)
            {
                // Requires quotes.
                text.Append('\"');
                if (value.IndexOf('\"') != -1)
                    text.Append(value.Replace("\"", "\"\""));
                else
                    text.Append(value);
                text.Append('\"');
            }
            else
            {
                // Doesn't need quotes.
                text.Append(value);
            }
        }
        
        /// <summary>
        /// Parses a CSV file and returns a list of lines.
        /// </summary>
        /// <param name="csv">The raw CSV data to parse.</param>
        /// <returns>Returns the list of lines in the file with each line containing a list of CSV columns.</returns>
        public static IEnumerable<string[]> ParseCsv(string csv)
        {
            return ParseCsv(csv, ',');
        }

        /// <summary>
        /// Parses a CSV file with a non-standard column seperator and returns a list of lines.
        /// </summary>
        /// <param name="csv">The raw CSV data to parse.</param>
        /// <param name="delimiter">The delimiter to use to seperate columns.</param>
        /// <returns>Returns the list of lines in the file with each line containing a list of CSV columns.</returns>
        /// <remarks>It is recommeneded you use the ParseCsvStream method instead where possible as it allows for processing data as it is requested instead of loading all data at once into memory.</remarks>
        public static IEnumerable<string[]> ParseCsv(string csv, char delimiter)
        {
            List<string[]> lines = new List<string[]>();
            // The lines list travels in the state array, and AddToLines copies each row out before
            // the parser clears its column buffer.
            ParseCsvEx(csv, AddToLines, delimiter, true, new object[] { lines });
            return lines;
        }

        static void AddToLines(List<string> data, object[] state)
        {
            List<string[]> lines = (List<string[]>)state[0];
            // The parser reuses and clears this list after the callback, so it must be copied here
            // rather than stored.
            lines.Add(data.ToArray());
        }

        /// <summary>
        /// Parses a CSV file via the callback method.
        /// </summary>
        /// <param name="csv">The data of the CSV file.</param>
        /// <param name="processData">The callback to use when a line is extracted from the CSV.</param>
        /// <param name="state">Optional state to pass back when calling the processData callback.</param>
        /// <remarks>The state object is pased back and forth to the calling code so it can contain variables needed to process the data as it is parsed.</remarks>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, object[] state)
        {
            ParseCsvEx(csv, processData, ',', true, state);
        }

        /// <summary>
        /// Parses a CSV file via the callback method and with a non-standard delimiter and with or without quotes support.
        /// </summary>
        /// <param name="csv">The data of the CSV file.</param>
        /// <param name="processData">The callback to use when a line is extracted from the CSV.</param>
        /// <param name="delimiter">The delimiter to use when sperating values in the file.</param>
        /// <param name="acceptQuotes">When true will enable support for fields wrapped in quotes. When false values are accepted as is.</param>
        /// <param name="state">Optional state to pass back when calling the processData callback.</param>
        /// <remarks>The state object is pased back and forth to the calling code so it can contain variables needed to process the data as it is parsed.</remarks>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, char delimiter, bool acceptQuotes, object[] state)
        {
            // The columns list is reused for every line. Callbacks must copy what they keep,
            // because the list is cleared after each call.
            List<string> columns = new List<string>();
            // Records whether the last field ended on a delimiter, so a trailing empty column
            // ("a,b,") is still counted.
            bool gotLastDelimiter = false;
            int index = 0;
            while (index < csv.Length)
            {
                if ((csv[index] == '"') && acceptQuotes)
                {
                    // Quoted string.
                    int close_index = FindClosingQuotePosition(csv, '"', index + 1);
                    if (close_index != -1)
                    {
                        // Strips the surrounding quotes and turns doubled quotes back into single
                        // ones.
                        string value = csv.Substring(index + 1, close_index - index - 1).Replace("\"\"", "\"");
                        columns.Add(value);

                        // Any text between the closing quote and the next delimiter or line break
                        // is dropped, so "ab"x gives ab.
                        index = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, close_index + 1);
                        // No delimiter or line break follows, so int.MaxValue pushes index past
                        // the end and ends the loop.
                        if (index == -1)
                            index = int.MaxValue;
                        if ((index < csv.Length) && (csv[index] == delimiter))
                        {
                            // The delimiter is consumed here; a CR or LF is left for the
                            // end-of-line branch to handle.
                            index++; // Just eat last delimiter.
                            gotLastDelimiter = true;
                        }
                        else
                        {
                            gotLastDelimiter = false;
                        }
                    }
                    else
                    {
                        // The file has ended with a quoted string still open.
                        return;
                    }
                }
                else if ((csv[index] == '\r') || (csv[index] == '\n'))
                {
                    // End of line.
                    if ((csv[index] == '\r') && (csv.Length > index + 1) && (csv[index + 1] == '\n'))
                    {
                        // Swallow both.
                        index += 2;
                    }
                    else
                    {
                        // Single character.
                        index++;
                    }
                    // A line ending on a delimiter gets one empty final column, so "a,b," gives
                    // three columns.
                    if (gotLastDelimiter)
                        columns.Add(string.Empty);
                    processData(columns, state);
                    // The list is cleared only after the callback returns. Because of this, an
                    // empty line calls the callback with no columns.
                    columns.Clear();
                    gotLastDelimiter = false;
                }
                else
                {
                    // A NUL character stops all parsing, so anything after it is ignored.
                    if (csv[index] == '\0')
                        break;

                    // Unquoted string.
                    int end_index = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, index);
                    // Must be worked out before end_index is replaced by csv.Length, because
                    // csv[-1] would throw.
                    gotLastDelimiter = (end_index != -1) && (csv[end_index] == delimiter);
                    if (end_index == -1)
                        end_index = csv.Length;
                    string value = csv.Substring(index, end_index - index);
                    columns.Add(value);

                    // There is no line ending left; the loop below delivers this final row.
                    if (end_index == csv.Length)
                        break;

                    // End of line.
                    if ((csv[end_index] == '\r') && (csv.Length > end_index + 1) && (csv[end_index + 1] == '\n'))
                    {
                        // Skip the CR; the LF ends the line.
                        index = end_index + 1;
                    }
                    else if (csv[end_index] == delimiter)
                    {
                        // Skips the delimiter. The next field starts right after it, and may be a
                        // quoted field.
                        index = end_index + 1;
                    }
                    else
                    {
                        // The CR or LF is left in place so the end-of-line branch delivers the row
                        // on the next pass.
                        index = end_index;
                    }
                }
            }

            // Handle last line.
            if (gotLastDelimiter && columns.Count > 0)
                columns.Add(string.Empty);
            // Delivers a final line that had no line ending. A callback is never made for empty
            // trailing input.
            if (columns.Count > 0)
                processData(columns, state);
        }

        /// <summary>
        /// Parses a CSV file from a stream in chuncks allowing for iterative processing.
        /// </summary>
        /// <param name="reader">The reader of the stream being parsed.</param>
        /// <returns>Returns a chunk of data containing the columns of the line being returned.</returns>
        /// <remarks>The columns of each line are returned via the method instead of IEnumerator in order to be more efficient in memory by not creating a new array per line.</remarks>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader)
        {
            return ParseCsvStream(reader, ',');
        }

        /// <summary>
        /// Parses a CSV file from a stream in chuncks allowing for iterative processing.
        /// </summary>
        /// <param name="reader">The reader of the stream being parsed.</param>
        /// <param name="delimiter">The delimiter to use when extracting the value from the stream.</param>
        /// <returns>Returns a chunk of data containing the columns of the line being returned.</returns>
        /// <remarks>The columns of each line are returned via the method instead of IEnumerator in order to be more efficient in memory by not creating a new array per line.</remarks>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter)
        {
            return ParseCsvStream(reader, delimiter, '"');
        }

        /// <summary>
        /// Parses a CSV file from a stream in chuncks allowing for iterative processing.
        /// </summary>
        /// <param name="reader">The reader of the stream being parsed.</param>
        /// <param name="delimiter">The delimiter to use when extracting the value from the stream.</param>
        /// <param name="quoteCharacter">A character used to quote a field with. Pass char.MaxValue to disable quote handling.</param>
        /// <returns>Returns a chunk of data containing the columns of the line being returned.</returns>
        /// <remarks>The columns of each line are returned via the method instead of IEnumerator in order to be more efficient in memory by not creating a new array per line.</remarks>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter, char quoteCharacter)
        {
            List<string> columns = new List<string>();
            // Reads whole lines with ReadLine, so a CR, LF or CR LF all end a line and the ending
            // is never part of a value.
            while (reader.Peek() != -1)
            {
                string line = reader.ReadLine();

                // Reset for every line; only a delimiter at the very end of a line adds the empty
                // last column.
                bool gotLastDelimiter = false;
                int index = 0;
                while (index < line.Length)
                {
                    // char.MaxValue turns quote handling off, so quote characters become plain
                    // text.
                    if ((quoteCharacter != char.MaxValue) && (line[index] == quoteCharacter))
                    {
                        // Quoted string.
                        int close_index = FindClosingQuotePosition(line, quoteCharacter, index + 1);
                        if (close_index != -1)
                        {
                            // Doubled quote characters are unescaped.
                            string value = line.Substring(index + 1, close_index - index - 1).Replace(new string(quoteCharacter, 2), quoteCharacter.ToString());
                            columns.Add(value);

                            // Text after the closing quote and before the next delimiter is
                            // dropped.
                            int end_index = line.IndexOf(delimiter, close_index + 1);
                            gotLastDelimiter = end_index != -1;
                            index = gotLastDelimiter ? end_index + 1 : line.Length;
                        }
                        else
                        {
                            // While reached on either quotes that are not closed or line-break escaped data.
                            // Consume the rest of the data.
                            StringBuilder valueParts = new StringBuilder();
                            // The quoted value runs on past the line break. AppendLine adds
                            // Environment.NewLine, so the original CR LF or LF is not kept.
                            valueParts.AppendLine(line.Substring(index + 1));
                            while (reader.Peek() != -1)
                            {
                                line = reader.ReadLine();
                                // On a continued line the closing quote is searched for from
                                // column 0.
                                close_index = FindClosingQuotePosition(line, quoteCharacter, 0);
                                if (close_index != -1)
                                {
                                    valueParts.Append(line.Substring(0, close_index));

                                    // The search starts at the closing quote itself; since that is
                                    // not the delimiter, the result is the same.
                                    int end_index = line.IndexOf(delimiter, close_index);
                                    gotLastDelimiter = end_index != -1;
                                    index = gotLastDelimiter ? end_index + 1: line.Length;
                                    break;
                                }
                                else
                                {
                                    valueParts.AppendLine(line);
                                }
                            }
                            if (close_index == -1)
                            {
                                index = line.Length;
                                gotLastDelimiter = false;
                            }
                            // If the stream ends before a closing quote, the text collected so far
                            // is still added as the value.
                            columns.Add(valueParts.ToString().Replace(new string(quoteCharacter, 2), quoteCharacter.ToString()));
                        }
                    }
                    else
                    {
                        if (line[index] == '\0')
                            break;

                        // Unquoted string.
                        int end_index = line.IndexOf(delimiter, index);
                        gotLastDelimiter = end_index != -1;
                        columns.Add(gotLastDelimiter ? line.Substring(index, end_index - index) : line.Substring(index));
                        index = gotLastDelimiter ? end_index + 1 : line.Length;
                    }
                }

                // Handle last column.
                if (gotLastDelimiter && columns.Count > 0)
                    columns.Add(string.Empty);
                if (columns.Count > 0)
                {
                    // A new array is yielded for every line, while the columns buffer is reused.
                    yield return columns.ToArray();
                    columns.Clear();
                }
            }

            // Only a value still open when the stream ended can leave columns here; the loop
            // clears the buffer after each yielded line.
            if (columns.Count > 0)
                yield return columns.ToArray();
        }

        /// <summary>
        /// Returns the index of the first quote that is not doubled, or -1. In a"",x" the result
        /// points at the last quote.
        /// </summary>
        static int FindClosingQuotePosition(string input, char quoteCharacter, int start)
        {
            int index = start;
            while (index < input.Length)
            {
                index = input.IndexOf(quoteCharacter, index);
                if (index == -1)
                    return -1;
                // A quote that is the last character of the input is a closing quote, not an
                // escape.
                if ((input.Length > index + 1) && (input[index + 1] == quoteCharacter))
                    index += 2; // Skip the double quotes that are escaped quotes.
                else
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Represent a callback method for processing data returned from a CSV parse.
        /// </summary>
        /// <param name="data">The data being returned for processing. Each item in the list is a column.</param>
        /// <param name="state">An object of varying contents to assist in the processing of the data returned.</param>
        public delegate void ProcessDataDelegate(List<string> data, object[] state);
    }
}
