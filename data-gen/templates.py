# Writes templates.txt (per GUI template the nodes, names and kinds its window code looks up: proxy paths, event source names, list items) and loca_tags.txt. Run: python3 data-gen/templates.py
import re,os,glob,collections
HERE=os.path.dirname(os.path.abspath(__file__)); SRC=os.path.join(HERE,'..','001_Frontend','src')
files=[f for f in glob.glob(SRC+'/**/*.cs',recursive=True)]
text={f:open(f,encoding='utf-8',errors='ignore').read() for f in files}
consts={}
for f,t in text.items():
    for m in re.finditer(r'const\s+string\s+(\w+)\s*=\s*"([^"]*)"\s*;',t): consts[m.group(1)]=m.group(2)
tmpl=set()
for t in text.values():
    for m in re.finditer(r'"(GUI/[A-Za-z0-9_/]+)\.raw\.nui"',t): tmpl.add(m.group(1))
for n in ["MessengerWindow","MessengerSlideButtonWindow","MessengerBubbleWindow","MessengerDropdown","MessengerToolTipPopup","MessengerFadingErrorTextWindow","MessengerConfirmationWindow","MessengerChannelSelectionWindow"]:
    tmpl.add("GUI/Messenger/"+n)
byname={os.path.basename(p):p for p in tmpl}
PT={'LabelProxy':'Label','ButtonProxy':'Button','SwitchProxy':'Switch','SliderProxy':'Slider','BitmapProxy':'Bitmap','ChoiceProxy':'Choice',
 'PieProxy':'Pie','TextBoxProxy':'TextBox','WindowProxy':'Window','AnimationProxy':'AnimationNode','BevelProxy':'Bevel','ScrollGroupProxy':'ScrollGroup',
 'ListBoxProxy':'ListBox','VirtualListBoxProxy':'VirtualListBox','ReferenceProxy':'Group','GroupProxy':'Group','MeshProxy':'Group','ImageItemProxy':'Bitmap',
 'VerticalGroupProxy':'Group','HorizontalGroupProxy':'Group','ControlProxy':'Button'}
nodes=collections.defaultdict(dict)  # tmpl -> path tuple -> type
rank={'Group':0}
def inter(n):
    for k,v in (('ani','AnimationNode'),('btn','Button'),('swt','Switch'),('sld','Slider'),('scr','ScrollGroup'),('chc','Choice')):
        if n.startswith(k): return v
    return 'Group'
items={'ListItem':{},'MessengerListItem':{}}
resource_labels=[]
LEAF=('Label','Bitmap','Bevel','Pie')  # kinds without children: one that has children found under it becomes a group
def put(d,comps,typ):
    for i in range(len(comps)):
        p=tuple(comps[:i+1]); ty=typ if i==len(comps)-1 else inter(comps[i])
        if p not in d or d[p]=='Group' and ty not in LEAF or i<len(comps)-1 and d[p] in LEAF: d[p]=ty
def additem(which,comps,typ): put(items[which],comps,typ)
def add(win,comps,typ):
    if win in byname: put(nodes[byname[win]],comps,typ)
def argparts(s):
    out=[];i=0
    for m in re.finditer(r'"((?:[^"\\]|\\.)*)"|\b(this\.Name|Name|[A-Za-z_]\w*)\b',s):
        if m.group(1) is not None: out.append(('L',m.group(1)))
        else:
            w=m.group(2)
            if w in ('this.Name','Name'): out.append(('N',None))
            elif w in consts: out.append(('L',consts[w]))
            else: out.append(('V',w))
    return out
def fmt(m):
    args=[a.strip() for a in re.findall(r'(?:[^,()]|\([^()]*\))+',m.group(2))]
    out=re.sub(r'\{(\d+)\}',lambda k: '"+'+(args[int(k.group(1))] if int(k.group(1))<len(args) else 'X')+'+"',m.group(1))
    return '"'+out+'"'
for f in list(text):
    text[f]=re.sub(r'string\.Format\s*\(\s*"([^"]*)"\s*,\s*([^;]*?)\)(?=\s*\))',fmt,text[f])
cls_base={}; cls_tmpl={}; file_cls={}
for f,t in text.items():
    cm=re.search(r'\bclass\s+(\w+)(?:<[^>]*>)?\s*:\s*(\w+)',t)
    if not cm: continue
    file_cls[f]=cm.group(1); cls_base.setdefault(cm.group(1),cm.group(2))
    bm=re.search(r':\s*base\s*\([^;]*?"(GUI/[A-Za-z0-9_/]+)\.raw\.nui"',t)
    if bm: cls_tmpl[cm.group(1)]=os.path.basename(bm.group(1))
def owner(c):
    for _ in range(6):
        if c in cls_tmpl: return cls_tmpl[c]
        c=cls_base.get(c)
        if not c: return None
def owners(c):  # a base class without a template of its own serves its subclasses' templates
    def anc(d):
        for _ in range(6):
            d=cls_base.get(d)
            if d==c: return True
    return [owner(c)] if owner(c) else [cls_tmpl[d] for d in cls_tmpl if anc(d)] or [None]
for f,t,own in [(f,t,o) for f,t in text.items() for o in (owners(file_cls[f]) if f in file_cls else [None])]:
    if os.path.basename(f).startswith('Messenger'): own=own or 'MessengerWindow'
    for m in re.finditer(r'SetResourceLabelState\s*\(([^;]*?)\)\s*;',t):
        a=[x.strip() for x in re.findall(r'(?:[^,()]|\([^()]*\))+',m.group(1))]
        path=''.join(own if k=='N' else (v if k=='L' else '\x00') for k,v in argparts(a[1])) if len(a)>1 and own else '\x00'
        if '\x00' not in path: resource_labels.append([c for c in re.split(r'[.@]',path) if c])
    calls=[(m.group(1),m.group(2)) for m in re.finditer(r'(?:Create|GetNamedItem)\s*<\s*(\w+)\s*>\s*\(([^;]*?)\)\s*[;.)=]',t)]
    for m in re.finditer(r'new\s+LoadedGroupController\s*\(([^;]*?)\)\s*;',t):  # its switch path, then its label path
        a=[x.strip() for x in re.findall(r'(?:[^,()]|\([^()]*\))+',m.group(1))]
        calls+=list(zip(('SwitchProxy','LabelProxy'),a[2:4]))
    for ptype,args in calls:
        typ=PT.get(ptype)
        if not typ: continue
        parts=argparts(args)
        if not parts: continue
        s=''
        multi=',' in args
        for k,v in parts:
            piece = own if k=='N' else (v if k=='L' else '\x00')
            if piece is None: piece='\x00'
            s += ('.' if multi and s else '')+piece
        s=s.replace('.@','@').replace('@.','@')
        if '\x00' in s: continue   # a variable part: the name is made at run time
        comps=[c for c in re.split(r'[.@]',s) if c]
        if len(comps)<2: continue
        add(comps[0],comps[1:],typ)
    for m in re.finditer(r'(?:GetItem|GetDefaultItem)<(\w+)>\((?:[^,()]*,)?\s*\$?"([\w.]+)"\s*\)',t):
        typ=PT.get(m.group(1))
        if typ: additem('MessengerListItem' if 'MessengerFrontend' in f else 'ListItem',m.group(2).split('.'),typ)
    if own:
        for sw in re.finditer(r'switch\s*\(\s*[\w.]*SourceName\s*\)\s*\{',t):
            d=1;j=sw.end()
            while d and j<len(t): d+=(t[j]=='{')-(t[j]=='}'); j+=1
            for c in re.finditer(r'case\s+"(\w+)"\s*:',t[sw.end():j]):
                n=c.group(1)
                if n!=own and (n,) not in nodes[byname[own]]: add(own,[n],'Button')
        for m in re.finditer(r'SourceName\s*==\s*"(\w+)"|case\s+"((?:btn|chc|txt|sld)\w*)"\s*:',t):
            n=m.group(1) or m.group(2)
            if n!=own and (own,) and (n,) not in nodes[byname[own]]: add(own,[n],'Button')
add('MessengerSlideButtonWindow',['btnSlideButton'],'Button')
for n,k in (('lblUnreadCount','Label'),('swtUnread','Switch'),('wndMessengerButtonRestriction','Group'),('btnOk','Button'),('btnSlideButton','Button'),('btnGlobalOptions','Button'),('swtView','Switch')):
    additem('MessengerListItem',[n],k)
# The paths in templates_runtime.txt: the window name's longest template prefix owns it; a part after a list (lst*, List*)
# is an item, whose nodes go to the shared item template.
def place(comps,typ):
    win=max((b for b in byname if comps[0]==b or comps[0].startswith(b+'_') or comps[0][len(b):].isdigit() and comps[0].startswith(b)),key=len,default=None)
    if not win: return
    if '*' in comps:
        i=comps.index('*')
        if i+1<len(comps): additem('MessengerListItem' if 'Messenger' in win else 'ListItem',comps[i+1:],typ)
        add(win,comps[1:i],'ListBox' if comps[i-1].startswith('lst') or comps[i-1].startswith('List') else inter(comps[i-1]))
    else: add(win,comps[1:],typ)
for line in open(os.path.join(HERE,'templates_runtime.txt')):
    if line.startswith('#') or not line.strip(): continue
    path,typ=line.split()
    place([c for c in re.split(r'[.@]',path) if c],typ)
for comps in resource_labels:  # NUIHelper.SetResourceLabelState: the nodes it sets under the path it is given
    comps=[('*' if i and comps[i-1].startswith(('lst','List')) else c) for i,c in enumerate(comps)]
    for n,k in (('lblAmount','Label'),('swtState','Switch'),('swtStateIcon','Switch'),('swtIconsResourceIcon','Switch')): place(comps+[n],k)
with open(os.path.join(HERE,'templates.txt'),'w') as o:
    o.write('# GUI/**/*.raw.nui: one block per template; each line: <indent by depth> <NodeKind> <name> (the nodes the window code looks up)\n')
    for p in sorted(tmpl):
        o.write(p+'.raw.nui\n')
        for path,ty in sorted(nodes[p].items()):
            # Messenger lists take their theme's item; a game list box none, so each item takes the template its
            # ListBoxChild names; a game virtual list one that SwitchToGame keeps loaded.
            ref='=MessengerListItem' if ty in ('VirtualListBox','ListBox') and 'Messenger' in p else ('=ButtonLabel' if ty=='VirtualListBox' else '')
            o.write('  '*len(path)+ty+' '+path[-1]+ref+'\n')
    for it,d in items.items():
        o.write('GUI/Themes/'+it+'.raw.nui Group\n')
        for path,ty in sorted(d.items()):
            o.write('  '*len(path)+ty+' '+path[-1]+'\n')
    # The item templates the code names (ListBoxChild, s_UsedUITemplates), each with ListItem's nodes.
    used={l for t in text.values() for m in re.finditer(r'new\s+(?:Magma\.NUI\.)?ListBoxChild\s*\(([^,]*),|s_UsedUITemplates\s*=\s*new\s+string\s*\[\s*\]\s*\{([^}]*)\}',t) for l in re.findall(r'"(\w+)"',m.group(1) or m.group(2))}
    for n in sorted(used): o.write('GUI/Themes/'+n+'.raw.nui Group=ListItem\n')
# loca_tags.txt: every literal tag the code passes to Localization.(Dynamic)Translate(Format)
tags=sorted({m.group(1) for t in text.values() for m in re.finditer(r'Localization\.(?:Dynamic)?Translate(?:Format)?\(\s*"([^"]+)"',t)}|{'World'})  # and the default region filter, which reaches Translate in a variable
open(os.path.join(HERE,'loca_tags.txt'),'w').write('\n'.join(tags)+'\n')
