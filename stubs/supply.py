#!/usr/bin/env python3
"""Stand-in for the power supply on its serial line: not the device, a small working replacement.

python3 stubs/supply.py [EEPROM_FILE] opens a pseudo-terminal, prints the path of its slave side
as the first line, then serves until it is ended. It answers SCPI memory commands from its
1024-word configuration memory and bootloader Intel-hex records from its 64 KiB flash.
Like the supply, it ends an SCPI command only at "\r" and ends its SCPI replies with "\r\n";
bootloader replies end with "\r".
"""
import os, pty, select, sys, tty

flash = bytearray(b"\xff" * 0x10000)
eeprom = [0] * 1024
if len(sys.argv) > 1:
    for i, word in enumerate(open(sys.argv[1]).read().split()[:1024]):
        eeprom[i] = int(word, 16)


def data_record(address):
    body = bytes([16, address >> 8, address & 0xFF, 0]) + flash[address:address + 16]
    return ":" + body.hex().upper() + "%02X" % (-sum(body) & 0xFF)


def record(text):
    """Carries out one bootloader record; returns the reply lines."""
    try:
        raw = bytes.fromhex(text[1:])
    except ValueError:
        return [text + "X"]
    if sum(raw) & 0xFF:
        return [text + "X"]
    address, kind, data = raw[1] << 8 | raw[2], raw[3], raw[4:-1]
    lines = []
    if kind == 0:
        flash[address:address + len(data)] = data[:len(flash) - address]
    elif kind == 3 and data[:1] == b"\x01":
        flash[:] = b"\xff" * len(flash)
    elif kind == 3 and data[:1] == b"\x08" and len(data) >= 3:
        start = (data[1] << 8 | data[2]) & ~0x7F
        flash[start:start + 128] = b"\xff" * 128
    elif kind == 4 and len(data) >= 4:
        start, end = data[0] << 8 | data[1], data[2] << 8 | data[3]
        lines = [data_record(a) for a in range(start, end + 1, 16)]
    elif not (kind == 1 or kind == 3 and data[:1] == b"\x05"):
        return [text + "N"]
    return [text + "."] + lines


def command(text):
    """Carries out one SCPI command; returns the reply lines."""
    words = text.split()
    if len(words) == 2 and words[0].upper() in ("DIAG:MEM:READ", "DIAG:MEM:WRITE"):
        values = [int(v.strip().upper().replace("#H", ""), 16) for v in words[1].split(",")]
        if values[0] > 1023:
            return ['-222,"Data out of range"']
        if words[0].upper() == "DIAG:MEM:READ":
            return ["0x%02X= #h%04X" % (values[0] & 0xFF, eeprom[values[0]])]
        eeprom[values[0]] = values[1] & 0xFFFF
        return []
    return ['-113,"Undefined header"']


def serve(master):
    buffer = ""
    while True:
        select.select([master], [], [])
        buffer += os.read(master, 4096).decode("ascii", "replace")
        while buffer:
            buffer = buffer.lstrip("\r\n")
            if buffer.startswith(":"):
                try:
                    size = 11 + 2 * int(buffer[1:3], 16)
                except ValueError:
                    size = 3
                if len(buffer) < size:
                    break
                reply, buffer = record(buffer[:size]), buffer[size:]
                end = "\r"
            else:
                if "\r" not in buffer:
                    break
                line, buffer = buffer.split("\r", 1)
                try:
                    reply = command(line)
                except (ValueError, IndexError):
                    reply = ['-113,"Undefined header"']
                end = "\r\n"
            os.write(master, "".join(r + end for r in reply).encode("ascii"))


master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
serve(master)
