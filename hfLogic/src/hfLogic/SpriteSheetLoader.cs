/*
 * Builds a list of frame bitmaps from a PNG sprite sheet, using a JSON layout file with the same
 * name beside it. Load first reads and checks the layout through ReadMeta, checks the image size
 * against the layout, then copies each cell in row-major order into its own bitmap until the frame
 * count is reached. The returned SpriteSheet carries those frames along with the layout's grid
 * size, frame size, frame rate and source name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace hfLogic;

/// <summary>
/// Slices a sprite sheet PNG into individual frame bitmaps, using
/// the layout file that sits beside it.
/// </summary>
public sealed class SpriteSheetLoader
{
    /// <summary>
    /// The logger factory is resolved from Core.Factory only on the first log call, not when the
    /// class is first used.
    /// </summary>
    static readonly Lazy<ILogger<SpriteSheetLoader>> __logger = new(() => Core.Factory.Resolve<ILoggerFactory>().CreateLogger<SpriteSheetLoader>());
    static ILogger<SpriteSheetLoader> Logger => __logger.Value;
    public sealed class SpriteSheet
    {
        public List<Bitmap> Frames { get; init; } = [];
        public int Fps { get; init; }
        public int Columns { get; init; }
        public int Rows { get; init; }
        public int FrameWidth { get; init; }
        public int FrameHeight { get; init; }
        public string SourceFile { get; init; } = string.Empty;
    }

    sealed class Meta
    {
        public string Image { get; set; } = "";
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public int Columns { get; set; }
        public int Rows { get; set; }
        public int FrameCount { get; set; }
        public int Fps { get; set; }
        public string SourceFile { get; set; } = "";
        public int SheetWidth { get; set; }
        public int SheetHeight { get; set; }
    }

    public static SpriteSheet Load(string pngPath)
    {
        Meta meta = ReadMeta(pngPath);
        using Bitmap sheet = new(pngPath);
        // A size mismatch throws rather than slicing, because the cell rectangles come from the
        // layout's frame size and would misalign on a resized image.
        if (sheet.Width != meta.SheetWidth || sheet.Height != meta.SheetHeight)
        {
            throw new InvalidOperationException(
                $"Sprite sheet '{pngPath}' is {sheet.Width}x{sheet.Height}, " +
                $"but its .json says {meta.SheetWidth}x{meta.SheetHeight}. Was the image resized?");
        }

        List<Bitmap> frames = new(meta.FrameCount);
        int remaining = meta.FrameCount;
        Logger.LogDebug($"Loading Sprite Sheet {pngPath} with Width {meta.FrameWidth} Height {meta.FrameHeight} FrameCount {meta.FrameCount}");
        // Cells are read left to right, top to bottom, and both loops stop once FrameCount frames
        // are made: with 4 columns, 3 rows and FrameCount 10, rows 0 and 1 are full and row 2
        // yields columns 0 and 1 only. A grid smaller than FrameCount yields fewer frames.
        for (int row = 0; row < meta.Rows && remaining > 0; row++)
        {
            for (int col = 0; col < meta.Columns && remaining > 0; col++, remaining--)
            {
                Rectangle cell = new(col * meta.FrameWidth, row * meta.FrameHeight,
                    meta.FrameWidth, meta.FrameHeight);
                // Each frame bitmap is returned to the caller and is not disposed here; only the
                // sheet and each Graphics are disposed by their using declarations.
                Bitmap frame = new(meta.FrameWidth, meta.FrameHeight);
                using Graphics g = Graphics.FromImage(frame);
                g.DrawImage(sheet,
                    new Rectangle(0, 0, meta.FrameWidth, meta.FrameHeight),
                    cell, GraphicsUnit.Pixel);
                frames.Add(frame);
            }
        }
        return new SpriteSheet
        {
            Frames = frames,
            Fps = meta.Fps,
            Columns = meta.Columns,
            Rows = meta.Rows,
            FrameWidth = meta.FrameWidth,
            FrameHeight = meta.FrameHeight,
            SourceFile = meta.SourceFile
        };
    }

    static string MetaPathFor(string pngPath) => Path.ChangeExtension(pngPath, ".json");

    static Meta ReadMeta(string pngPath)
    {
        string metaPath = MetaPathFor(pngPath);
        if (!File.Exists(metaPath))
        {
            throw new InvalidOperationException(
                $"Sprite sheet '{pngPath}' has no layout file '{Path.GetFileName(metaPath)}' beside it.");
        }

        // With the camel-case policy, the layout's keys are expected in camelCase, such as
        // frameWidth and frameCount.
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
        Meta meta = JsonSerializer.Deserialize<Meta>(File.ReadAllText(metaPath), options)!;
        // Only frame size and count are checked; Columns, Rows, Fps and the sheet size are taken
        // as read.
        if (meta == null || meta.FrameWidth <= 0 || meta.FrameHeight <= 0 || meta.FrameCount <= 0)
        {
            throw new InvalidOperationException($"Layout file '{metaPath}' is missing its frame size or frame count.");
        }
        return meta;
    }
}
