#!/usr/bin/env python3
"""Writes initial.xml beside this script: the initial database of TORDAVAN.Start (read by
-initialize=FILE through VELNENEX.Core.ImportContext, in the format of ExportContext).

It holds the database root's tools, users and applications (initial_base.xml, written by hand)
followed by the stored types of every class that declares a _ClassID in 011 and the
VELNENEX.IO/Reports/Forms libraries, taken from the sources: one ObjectType (ComplexType for
ComplexValue classes) per class with AssemblyName/PrebuiltType, the nearest ancestor with a
_ClassID as BaseType and one ComplexField per _fieldID_X/_prop_X pair (fields of ancestors
without a _ClassID are folded in). Run it again when classes or fields change.
"""
import os
import re
import uuid
import sys

HERE = os.path.dirname(os.path.abspath(__file__))
MAIN = os.path.normpath(os.path.join(HERE, '..', '..'))
SOURCES = [('TORDAVAN.UserClient/src', 'TORDAVAN.UserClient.dll'),
           ('VELNENEX.IO/src', 'VELNENEX.IO.dll'),
           ('VELNENEX.Reports/src', 'VELNENEX.Reports.dll'),
           ('VELNENEX.Forms/src', 'VELNENEX.Forms.dll'),
           ('stubs/Laboratory', 'Laboratory.dll'),
           ('VELNENEX.Core/src', None)]          # 012: only looked up as base classes

T = {'float': '0ac0ac0a-c0ac-0bec-0003-000000000028', 'single': '0ac0ac0a-c0ac-0bec-0003-000000000028',
     'int': '0ac0ac0a-c0ac-0bec-0003-000000000036', 'int32': '0ac0ac0a-c0ac-0bec-0003-000000000036',
     'long': '0ac0ac0a-c0ac-0bec-0003-000000000038', 'int64': '0ac0ac0a-c0ac-0bec-0003-000000000038',
     'string': '0ac0ac0a-c0ac-0bec-0003-000000000046',
     'bool': '0ac0ac0a-c0ac-0bec-0003-000000000013', 'boolean': '0ac0ac0a-c0ac-0bec-0003-000000000013',
     'double': '0ac0ac0a-c0ac-0bec-0003-000000000024',
     'datetime': '0ac0ac0a-c0ac-0bec-0003-000000000022',
     'timespan': '0ac0ac0a-c0ac-0bec-0003-000000000049',
     'guid': '0ac0ac0a-c0ac-0bec-0003-000000000033',
     'blobdata': '0ac0ac0a-c0ac-0bec-0003-000000000011',
     'objectid': '0ac0ac0a-c0ac-0bec-0003-000000000002',
     'color': '6f2b1d9e-0c3a-4d51-9a07-1b3c5e7d0131',
     'expressionvalue<float>': '0ac0ac0a-c0ac-0bec-0001-000000000227',
     'expressionvalue<string>': '0ac0ac0a-c0ac-0bec-0001-000000000201',
     'expressionvalue<objectid>': '0ac0ac0a-c0ac-0bec-0001-000000000257',
     'expressionvalue<int>': '0ac0ac0a-c0ac-0bec-0001-000000000200',
     'expressionvalue<bool>': '0ac0ac0a-c0ac-0bec-0001-000000000202',
     'expressionvalue<double>': '0ac0ac0a-c0ac-0bec-0001-000000000229'}
CONTAINER_OF_OBJECTS = '0ac0ac0a-c0ac-0bec-0003-000000000019'
OBJECT_TYPE = '0ac0ac0a-c0ac-0bec-0003-000000000001'
COMPLEX_TYPE = '0ac0ac0a-c0ac-0bec-0003-000000000004'
ARRAY_CLASS = '0ac0ac0a-c0ac-0bec-0003-000000000007'
CLASSES_DICT = '6f2b1d9e-0c3a-4d51-9a07-1b3c5e7d0102'
DATATYPES_DICT = '6f2b1d9e-0c3a-4d51-9a07-1b3c5e7d0106'
NS_ID = uuid.UUID('6f2b1d9e-0c3a-4d51-9a07-1b3c5e7d0000')

CLASS_RE = re.compile(r'\b(?:public|internal)\s+(?:(?:abstract|sealed|partial|static)\s+)*class\s+(\w+)\s*(?:<[^>]*>)?\s*(?::\s*([\w.]+))?')
NS_RE = re.compile(r'^\s*namespace\s+([\w.]+)', re.M)
USING_RE = re.compile(r'^\s*using\s+([\w.]+)\s*;', re.M)
CLASSID_RE = re.compile(r'\b_ClassID(?:String)?\s*=\s*new(?:\s+[\w.]*ObjectID)?\s*\(\s*(?:@?"([0-9a-fA-F-]{36})"|(\w+\.)?_ClassIDString)\s*\)|_ClassIDString\s*=\s*@?"([0-9a-fA-F-]{36})"')
FIELDID_RE = re.compile(r'_fieldID_(\w+)\s*=\s*new(?:\s+(?:System\.)?Guid)?\s*\(\s*@?"([0-9a-fA-F-]{36})"')
FIELDID_NUM_RE = re.compile(r'_fieldID_(\w+)\s*=\s*new(?:\s+(?:System\.)?Guid)?\s*\(\s*((?:(?:0x)?[0-9a-fA-F]+\s*,\s*){10}(?:0x)?[0-9a-fA-F]+)\s*\)')


def numeric_guid(args):
    """new Guid(a, b, c, d0..d7) in the numeric form -> the 36-character text form."""
    v = [int(x, 16) if x.lower().startswith('0x') else int(x) for x in re.split(r'\s*,\s*', args.strip())]
    return str(uuid.UUID(fields=(v[0], v[1], v[2], v[3], v[4], int.from_bytes(bytes(v[5:11]), 'big'))))


STATIC_ID_RE = re.compile(r'(?:static\s+readonly|readonly\s+static)\s+[\w.]*ObjectID\s+(\w+)\s*=\s*new(?:\s+[\w.]*ObjectID)?\s*\(\s*@?"([0-9a-fA-F-]{36})"\s*\)')
PROP_RE = re.compile(r'\b(IValueProperty|IContainerProperty|IContainerValueProperty)\s*<\s*([\w.]+(?:\s*<\s*[\w.]+\s*>)?)\s*>\s+_prop_(\w+)\b')


def strip_comments(text):
    text = re.sub(r'/\*.*?\*/', '', text, flags=re.S)
    return re.sub(r'//[^\n]*', '', text)


def class_span(text, m):
    """from the class declaration to the brace that closes its body"""
    # braces inside string and char literals (e.g. a Regex @"\{([^\}]+)\}") do not count
    text = re.sub(r'@"(?:[^"]|"")*"|"(?:\\.|[^"\\\n])*"|\'(?:\\.|[^\'\\\n])\'',
                  lambda s: ' ' * len(s.group(0)), text)
    i = text.find('{', m.end())
    if i < 0:
        return m.start(), len(text)
    depth = 0
    for k in range(i, len(text)):
        if text[k] == '{':
            depth += 1
        elif text[k] == '}':
            depth -= 1
            if depth == 0:
                return m.start(), k + 1
    return m.start(), len(text)


def removed(folder):
    """The files that the folder's project leaves out of its build."""
    proj = os.path.dirname(os.path.join(MAIN, folder))
    return {os.path.normpath(os.path.join(proj, r))
            for f in os.listdir(proj) if f.endswith('.csproj')
            for r in re.findall(r'<Compile Remove="([^"]+)"', open(os.path.join(proj, f)).read())}


def parse():
    classes = []
    for folder, assembly in SOURCES:
        root = os.path.join(MAIN, folder)
        skip = removed(folder)
        for dirpath, dirnames, files in os.walk(root):
            dirnames.sort()
            for f in sorted(files):
                if not f.endswith('.cs') or os.path.join(dirpath, f) in skip:
                    continue
                text = strip_comments(open(os.path.join(dirpath, f), encoding='utf-8-sig', errors='replace').read())
                usings = USING_RE.findall(text)
                matches = list(CLASS_RE.finditer(text))
                spans = [class_span(text, m) for m in matches]
                for i, m in enumerate(matches):
                    start, end = spans[i]
                    # the class body without the bodies of classes nested in it
                    inner = sorted(sp for j, sp in enumerate(spans) if j != i and start < sp[0] < end)
                    parts, pos = [], start
                    for a, b in inner:
                        if a >= pos:
                            parts.append(text[pos:a])
                            pos = b
                    parts.append(text[pos:end])
                    body = ''.join(parts)
                    ns = [n for n in NS_RE.finditer(text) if n.start() < m.start()]
                    namespace = ns[-1].group(1) if ns else ''
                    cid = None
                    for c in CLASSID_RE.finditer(body):
                        cid = c.group(1) or c.group(3) or cid
                        if cid:
                            break
                    props = {p.group(3): (p.group(1), p.group(2)) for p in PROP_RE.finditer(body)}
                    fields = [(name, guid.lower(), props.get(name)) for name, guid in FIELDID_RE.findall(body)]
                    fields += [(name, numeric_guid(args), props.get(name)) for name, args in FIELDID_NUM_RE.findall(body)]
                    statics = [(n, g.lower()) for n, g in STATIC_ID_RE.findall(body) if n != '_ClassID']
                    classes.append(dict(name=m.group(1), base=m.group(2), ns=namespace, usings=usings, statics=statics,
                                        id=cid.lower() if cid else None, fields=fields, assembly=assembly,
                                        file=os.path.relpath(os.path.join(dirpath, f), MAIN)))
    # partial classes: join the pieces
    joined = {}
    for c in classes:
        key = (c['ns'], c['name'], c['assembly'])
        if key in joined:
            j = joined[key]
            j['id'] = j['id'] or c['id']
            j['base'] = j['base'] or c['base']
            j['fields'] += [x for x in c['fields'] if x[1] not in {y[1] for y in j['fields']}]
        else:
            joined[key] = c
    return list(joined.values())


def resolve(classes, c, name):
    if not name:
        return None
    simple = name.split('.')[-1]
    cands = [x for x in classes if x['name'] == simple]
    if '.' in name:
        q = [x for x in cands if (x['ns'] + '.' + x['name']).endswith(name)]
        if q:
            return q[0]
    for pred in (lambda x: x['ns'] == c['ns'],
                 lambda x: c['ns'].startswith(x['ns'] + '.'),
                 lambda x: x['ns'] in c['usings']):
        q = [x for x in cands if pred(x)]
        if q:
            return q[0]
    return cands[0] if len(cands) == 1 else None


def data_type(classes, c, kind, arg, containers):
    a = re.sub(r'\s+', '', arg)
    a = re.sub(r'\w+\.', '', a)                      # qualifiers off, also inside <>
    key = a.lower()
    if kind in ('IContainerProperty', 'IContainerValueProperty'):
        if key == 'objectid':
            return CONTAINER_OF_OBJECTS
        comp = data_type(classes, c, 'IValueProperty', arg, containers)
        if comp is None:
            return None
        if comp not in containers:
            containers[comp] = str(uuid.uuid5(NS_ID, 'container:' + comp))
        return containers[comp]
    if key in T:
        return T[key]
    target = resolve(classes, c, re.sub(r'\s+', '', arg))
    if target and target['id']:
        return target['id']
    return None


def main():
    classes = parse()
    stored = [c for c in classes if c['assembly'] and c['id']]
    containers = {}
    out = []
    skipped = []
    seen = set()
    for c in stored:
        if c['id'] in seen:
            skipped.append('%s: class ID %s twice' % (c['file'], c['id']))
            continue
        seen.add(c['id'])
        fields = list(c['fields'])
        base = resolve(classes, c, c['base'])
        chain = set()
        # 012's Object is the stored base type itself: its fields are not folded in
        while base is not None and base['id'] is None and base['name'] not in chain \
                and not (base['assembly'] is None and base['name'] == 'Object'):
            chain.add(base['name'])
            fields = list(base['fields']) + fields
            base = resolve(classes, base, base['base'])
        is_value = base is not None and base['name'] == 'ComplexValue' or (c['base'] or '').endswith('ComplexValue')
        base_id = None if is_value else ((base['id'] if base is not None else None) or '0ac0ac0a-c0ac-0bec-0003-000000000002')
        lines = ['  <Object ID="%s" Class="%s" Name="%s">' % (c['id'], COMPLEX_TYPE if is_value else OBJECT_TYPE, c['name']),
                 '    <Field Name="Parent">%s</Field>' % CLASSES_DICT,
                 '    <Field Name="Group">%s</Field>' % c['id'],
                 '    <Field Name="AssemblyName">%s</Field>' % c['assembly'],
                 '    <Field Name="PrebuiltType">%s</Field>' % ((c['ns'] + '.' if c['ns'] else '') + c['name'])]
        if base_id:
            lines.append('    <Field Name="BaseType">%s</Field>' % base_id)
        fl = []
        for name, guid, prop in fields:
            if prop is None:
                continue
            dt = data_type(classes, c, prop[0], prop[1], containers)
            if dt is None:
                skipped.append('%s: field %s (%s<%s>) has no stored type' % (c['file'], name, prop[0], prop[1]))
                continue
            fl.append('        <ComplexField Name="%s" ID="%s" Type="%s" />' % (name, guid, dt))
        if fl:
            lines += ['    <Field Name="Fields">', '      <Container>'] + fl + ['      </Container>', '    </Field>']
        lines.append('  </Object>')
        out.append((c, '\n'.join(lines)))
    for comp, cid in sorted(containers.items(), key=lambda x: x[1]):
        out.append((None, '\n'.join([
            '  <Object ID="%s" Class="%s" Name="Container">' % (cid, ARRAY_CLASS),
            '    <Field Name="Parent">%s</Field>' % CLASSES_DICT,
            '    <Field Name="Group">%s</Field>' % cid,
            '    <Field Name="ComponentType">%s</Field>' % comp,
            '  </Object>'])))
    # the instances of singleton classes (e.g. CommandState.csDone) that the code refers to by ID
    # (those that initial_base.xml writes itself, with their values, are left to it)
    base_xml = open(os.path.join(HERE, 'initial_base.xml'), encoding='utf-8').read()
    seen |= set(re.findall(r'<Object ID="([0-9a-f-]{36})"', base_xml))
    instances = []
    for c in classes:
        if not c['assembly'] or not c['statics']:
            continue
        a, chain, class_id = c, set(), c['id']
        while a is not None and a['name'] != 'Singleton' and a['name'] not in chain:
            chain.add(a['name'])
            a = resolve(classes, a, a['base'])
            class_id = class_id or (a['id'] if a is not None else None)
        if a is None or class_id is None:
            continue
        for name, iid in c['statics']:
            if iid in seen:
                continue
            seen.add(iid)
            instances.append('  <Object ID="%s" Class="%s" Name="%s">\n    <Field Name="Parent">%s</Field>\n  </Object>' % (iid, class_id, name, DATATYPES_DICT))
    elements = '\n'.join('        <Element>%s</Element>' % (c['id'] if c else re.search(r'ID="([^"]+)"', x).group(1)) for c, x in out)
    types = '\n'.join(x for _, x in out)
    inst_elements = '\n'.join('        <Element>%s</Element>' % re.search(r'ID="([^"]+)"', x).group(1) for x in instances)
    xml = base_xml.replace('        <!--CLASSES-->', elements).replace('        <!--DATATYPES-->', inst_elements)
    xml = xml.replace('  <!--TYPES-->', types + '\n' + '\n'.join(instances))
    open(os.path.join(HERE, 'initial.xml'), 'w', encoding='utf-8').write(xml)
    for s in skipped:
        print('skipped', s, file=sys.stderr)
    print('%d types, %d containers, %d singleton instances' % (len(out) - len(containers), len(containers), len(instances)), file=sys.stderr)


if __name__ == '__main__':
    main()
