"""Part of the stand-in for the device engine DSE.dll (see dse.c): gives the built shared object
the engine's entry-point names. GNU ld reads '@' in a symbol name as a version, so dse.c spells a
name's leading '?' as Q and each '@' as W; this rewrites those names in .dynstr (same length) and
turns the SysV .hash into one bucket chaining every symbol, so that the lookup finds the new names
whatever their hash. Usage: fixsyms.py DSE.dll"""
import struct
import sys

path = sys.argv[1]
elf = bytearray(open(path, 'rb').read())
is64, end = elf[4] == 2, '<' if elf[5] == 1 else '>'
shoff, = struct.unpack_from(end + ('Q' if is64 else 'I'), elf, 0x28 if is64 else 0x20)
shentsize, shnum, shstrndx = struct.unpack_from(end + 'HHH', elf, 0x3A if is64 else 0x2E)


def section(i):
    # (name offset, file offset, size) of section header i
    h = shoff + i * shentsize
    if is64:
        name, = struct.unpack_from(end + 'I', elf, h)
        off, size = struct.unpack_from(end + 'QQ', elf, h + 0x18)
    else:
        name, = struct.unpack_from(end + 'I', elf, h)
        off, size = struct.unpack_from(end + 'II', elf, h + 0x10)
    return name, off, size


names = section(shstrndx)[1]
sections = {}
for i in range(shnum):
    name, off, size = section(i)
    sections[bytes(elf[names + name:elf.index(0, names + name)]).decode()] = (off, size)

off, size = sections['.dynstr']
pos, renamed = off, 0
while pos < off + size:
    stop = elf.index(0, pos)
    s = bytes(elf[pos:stop])
    if s.startswith(b'QDSE_GE_'):
        elf[pos:stop] = b'?' + s[1:].replace(b'W', b'@')
        renamed += 1
    pos = stop + 1

off, size = sections['.hash']
nbucket, nchain = struct.unpack_from(end + 'II', elf, off)
chains = [0] + list(range(nchain - 1))  # symbol i leads to i - 1, symbol 0 ends the chain
struct.pack_into(end + 'III%dI' % nchain, elf, off, 1, nchain, nchain - 1, *chains)

open(path, 'wb').write(elf)
print('fixsyms: %d entry points renamed' % renamed)
