#!/usr/bin/env python3
"""Stand-in for the comment converter that the setting Danmu2AssFilePath names.

Turns a danmaku XML file (<d p="time,mode,size,colour,...">text</d>) into an .ass subtitle file
beside it: scrolling comments move right to left, mode 4 sits at the bottom, mode 5 at the top.
Usage: danmaku2ass.py FILE.xml (a path with backslashes, as the program gives it, is taken as it is meant)
"""
import os, sys
import xml.etree.ElementTree as ET

WIDTH, HEIGHT, ROW, DURATION = 1280, 720, 36, 8.0
HEADER = """[Script Info]
ScriptType: v4.00+
PlayResX: %d
PlayResY: %d

[V4+ Styles]
Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding
Style: Danmaku, sans-serif, 32, &H00FFFFFF, &H00FFFFFF, &H00000000, &H00000000, 0, 0, 0, 0, 100, 100, 0, 0, 1, 1, 0, 7, 0, 0, 0, 1

[Events]
Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text
""" % (WIDTH, HEIGHT)


def stamp(t):
    cs = int(round(t * 100))
    return "%d:%02d:%02d.%02d" % (cs // 360000, cs // 6000 % 60, cs // 100 % 60, cs % 100)


def main(path):
    events = []
    comments = sorted(((float(d.get("p").split(",")[0]), d) for d in ET.parse(path).getroot().iter("d")), key=lambda c: c[0])
    for n, (start, d) in enumerate(comments):
        p = d.get("p").split(",")
        mode, colour = int(p[1]), int(p[3])
        bgr = "%02X%02X%02X" % (colour & 255, colour >> 8 & 255, colour >> 16 & 255)
        text = (d.text or "").replace("\n", "\\N")
        y = (n % (HEIGHT // ROW - 1)) * ROW
        if mode == 4:
            pos = "\\an2\\pos(%d,%d)" % (WIDTH // 2, HEIGHT - y)
        elif mode == 5:
            pos = "\\an8\\pos(%d,%d)" % (WIDTH // 2, y)
        else:
            pos = "\\move(%d,%d,%d,%d)" % (WIDTH, y, -len(text) * 32, y)
        events.append("Dialogue: 2,%s,%s,Danmaku,,0,0,0,,{%s\\c&H%s&}%s" % (stamp(start), stamp(start + DURATION), pos, bgr, text))
    with open(os.path.splitext(path)[0] + ".ass", "w", encoding="utf-8-sig") as f:
        f.write(HEADER + "\n".join(events) + "\n")


if __name__ == "__main__":
    main(sys.argv[1].replace("\\", os.sep))
