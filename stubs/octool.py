# Stand-in for the overclocking tool: publishes the sensors given, in order, in /dev/shm/OCToolShMem,
# in the layout of InterOp's packed structs.
# Usage: python3 stubs/octool.py NAME UNIT DIGITS VALUE [NAME UNIT DIGITS VALUE ...]
import struct, sys, time

args = sys.argv[1:]
sensors = [args[i:i + 4] for i in range(0, len(args), 4)]
data = struct.pack('<4I', 1, 0, int(time.time()), len(sensors))
for name, unit, digits, value in sensors:
	data += struct.pack('<512s16sId', name.encode('utf-16-le'), unit.encode('utf-16-le'), int(digits), float(value))
with open('/dev/shm/OCToolShMem', 'wb') as f:
	f.write(data + bytes(540 * (128 - len(sensors))))
