#!/usr/bin/env python3
"""Writes the placeholder content that MonoGame's content builder can't build here, straight in
the forms the game reads at run time, for every line of names.txt:

  effect NAME PARAM:TYPE...  NAME.xnb, an MGFX effect for OpenGL (GLSL) that draws texture times
                             vertex colour. A float4x4 parameter is the vertex transform; without
                             one the effect has only a pixel shader and SpriteBatch's own vertex
                             shader places the sprite. Without a texture parameter it draws the
                             vertex colour alone. (.fx needs Windows' shader compiler.)
  sound NAME                 NAME.xnb, a SoundEffect holding silent.wav.
  song NAME                  NAME.xnb, a Song naming NAME.ogg, a copy of silent.ogg beside it.
  animation NAME             NAME.wgl, a copy of blank.wgl.
  (Sound needs MonoGame's ffmpeg tools, which aren't served.)

Usage: generate.py OUTDIR. Files are rewritten only when their bytes change.
"""
import os, struct, sys, wave, zlib

here = os.path.dirname(os.path.abspath(__file__))
outdir = sys.argv[1]


def string(s):
    # BinaryWriter.Write(string): 7-bit encoded length, then UTF-8.
    b, n, out = s.encode(), len(s.encode()), b''
    while n >= 0x80:
        out += bytes([n & 0x7f | 0x80])
        n >>= 7
    return out + bytes([n]) + b


def xnb(readers, body):
    # XNB for DesktopGL ('d'), version 5, uncompressed: type readers, no shared resources, then
    # the asset as object 1.
    data = bytes([len(readers)]) + b''.join(string('Microsoft.Xna.Framework.Content.' + r) + struct.pack('<i', 0) for r in readers)
    data += b'\0\1' + body
    return b'XNBd\5\0' + struct.pack('<I', 10 + len(data)) + data


VS = '''uniform vec4 vs_uniforms_vec4[4];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	gl_Position = vec4(dot(vs_v0, vs_uniforms_vec4[0]), dot(vs_v0, vs_uniforms_vec4[1]), dot(vs_v0, vs_uniforms_vec4[2]), dot(vs_v0, vs_uniforms_vec4[3]));
	vFrontColor = vs_v1;
	vTexCoord0 = vs_v2;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS = '''%svarying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	gl_FragColor = %svFrontColor;
}
'''
# Parameter class and type (EffectParameterClass, EffectParameterType), rows, columns.
TYPES = {'float4x4': (2, 3, 4, 4), 'float': (0, 3, 1, 1), 'texture': (3, 7, 0, 0)}


def effect(params):
    params = [p.split(':') for p in params]
    kinds = [t for _, t in params]
    matrix = kinds.index('float4x4') if 'float4x4' in kinds else -1
    texture = kinds.index('texture') if 'texture' in kinds else -1
    shaders = []
    if matrix >= 0:
        # One constant buffer, the matrix at offset 0; attributes by usage: position, colour,
        # texture coordinate.
        attrs = b''.join(string('vs_v%d' % u) + bytes([u, 0]) + struct.pack('<h', 0) for u in range(3))
        shaders.append(b'\1' + struct.pack('<i', len(VS)) + VS.encode() + b'\0' + b'\1\0' + b'\3' + attrs)
    glsl = (PS % ('uniform sampler2D ps_s0;\n', 'texture2D(ps_s0, vTexCoord0.xy) * ') if texture >= 0 else PS % ('', '')).encode()
    samplers = b'\1' + b'\0\0\0\0' + string('ps_s0') + bytes([texture]) if texture >= 0 else b'\0'
    shaders.append(b'\0' + struct.pack('<i', len(glsl)) + glsl + samplers + b'\0\0')
    body = struct.pack('<i', 1) + string('vs_uniforms_vec4') + struct.pack('<hi', 64, 1) + struct.pack('<iH', matrix, 0) if matrix >= 0 else struct.pack('<i', 0)
    body += struct.pack('<i', len(shaders)) + b''.join(shaders)
    body += struct.pack('<i', len(params))
    for name, kind in params:
        cls, typ, rows, cols = TYPES[kind]
        body += bytes([cls, typ]) + string(name) + string('') + struct.pack('<i', 0) + bytes([rows, cols]) + struct.pack('<ii', 0, 0)
        body += b'\0' * (4 * rows * cols)
    vs, ps = (0, 1) if matrix >= 0 else (-1, 0)
    body += struct.pack('<i', 1) + string('Placeholder') + struct.pack('<ii', 0, 1) + string('P0') + struct.pack('<iii', 0, vs, ps) + b'\0\0\0'
    body += b'MGFX'
    # Header: signature, version 10, profile 0 (OpenGL), and the key the device caches it by.
    mgfx = b'MGFX\12\0' + struct.pack('<I', zlib.crc32(body)) + body
    return xnb(['EffectReader'], struct.pack('<i', len(mgfx)) + mgfx)


def sound():
    w = wave.open(os.path.join(here, 'silent.wav'))
    ch, width, rate, frames = w.getnchannels(), w.getsampwidth(), w.getframerate(), w.getnframes()
    pcm = w.readframes(frames)
    fmt = struct.pack('<hhiihhh', 1, ch, rate, rate * ch * width, ch * width, 8 * width, 0)
    body = struct.pack('<i', len(fmt)) + fmt + struct.pack('<i', len(pcm)) + pcm
    return xnb(['SoundEffectReader'], body + struct.pack('<iii', 0, frames, frames * 1000 // rate))


def song(name):
    # The duration, silent.ogg's ten minutes, is written as an Int32 object (type reader 2). A
    # one-second song ends and repeats every second on MonoGame's streaming thread, and such a
    # restart racing the game's unload of the song once left a playing source for the next song
    # (a NullReferenceException in OggStream.GetLength on the map loader's thread).
    return xnb(['SongReader', 'Int32Reader'], string(os.path.basename(name) + '.ogg') + b'\2' + struct.pack('<i', 600000))


def read(name):
    with open(os.path.join(here, name), 'rb') as f:
        return f.read()


def put(path, data):
    path = os.path.join(outdir, path)
    if os.path.exists(path):
        with open(path, 'rb') as f:
            if f.read() == data:
                return
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


for line in open(os.path.join(here, 'names.txt')):
    words = line.split()
    if not words or words[0].startswith('#'):
        continue
    kind, name = words[0], words[1]
    if kind == 'effect':
        put(name + '.xnb', effect(words[2:]))
    elif kind == 'sound':
        put(name + '.xnb', sound())
    elif kind == 'song':
        put(name + '.xnb', song(name))
        put(name + '.ogg', read('silent.ogg'))
    elif kind == 'animation':
        put(name + '.wgl', read('blank.wgl'))
    else:
        sys.exit('names.txt: unknown kind ' + kind)
