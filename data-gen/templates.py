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
# The windows the base expansion opens whose code waits for their Opening to Opened change after the open call
# (BaseExpansionTransitionWindow resets its opened flag after OpenModal; the cinematic's transition closes itself in that
# change's handler, once Show has finished): they open with an animation, so their templates get an opening track.
OPENING={'GUI/TransitionWindow','GUI/CinematicTransitionWindow'}
PT={'LabelProxy':'Label','ButtonProxy':'Button','SwitchProxy':'Switch','SliderProxy':'Slider','BitmapProxy':'Bitmap','ChoiceProxy':'Choice',
 'PieProxy':'Pie','TextBoxProxy':'TextBox','WindowProxy':'Window','AnimationProxy':'AnimationNode','BevelProxy':'Bevel','ScrollGroupProxy':'ScrollGroup',
 'ListBoxProxy':'ListBox','VirtualListBoxProxy':'VirtualListBox','ReferenceProxy':'Group','GroupProxy':'Group','MeshProxy':'Group','ImageItemProxy':'Bitmap',
 'VerticalGroupProxy':'Group','HorizontalGroupProxy':'Group','ControlProxy':'Button'}
nodes=collections.defaultdict(dict)  # tmpl -> path tuple -> type
rank={'Group':0}
def inter(n):
    for k,v in (('ani','AnimationNode'),('btn','Button'),('swt','Switch'),('sld','Slider'),('scr','ScrollGroup'),('chc','Choice'),('cb','Choice')):
        if n.startswith(k): return v
    return 'Group'
items={'ListItem':{},'MessengerListItem':{}}
list_items=collections.defaultdict(dict); list_roots={}  # list name -> the nodes of its rows; the kind of its rows
named=[]; children=[]; depth=set(); toggles=set(); whole=set(); item_names=collections.defaultdict(set)  # (window, name, kind, contained); path; (window, name, part index); window -> item node names
resource_labels=[]
LEAF=('Label','Bitmap','Bevel','Pie')  # kinds without children: one that has children found under it becomes a group
CONTROLS=('Button','Choice','TextBox','Slider')  # kinds that take input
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
def body(t,i):  # the braced block that starts at or after t[i]
    i=t.index('{',i); d=1; j=i+1
    while d and j<len(t): d+=(t[j]=='{')-(t[j]=='}'); j+=1
    return t[i:j]
def expand(expr,t,own,depth=0):  # the strings an expression of literals, Name and variables can take in file t (None: unknown)
    if not all(re.fullmatch(r'"(?:[^"\\]|\\.)*"|(?:this\.)?[A-Za-z_]\w*|\+',x) for x in re.findall(r'"(?:[^"\\]|\\.)*"|[\w.]+|\S',expr)): return None
    outs=['']
    for k,v in argparts(expr):
        opts=[v] if k=='L' else ([own] if own else None) if k=='N' else resolve(v,t,own,depth+1) if depth<3 else None
        if not opts: return None
        outs=[o+x for o in outs for x in opts]
        if len(outs)>16: return None
    return outs
def resolve(v,t,own,depth):  # a variable's values: each assignment's literal, expression, or the literals the called method of the file returns
    res=[]
    for a in re.findall(r'\b'+v+r'\s*=(?!=)\s*([^;]*);',t):
        a=a.strip(); c=re.match(r'(\w+)\s*\(',a); d=c and re.search(r'\b(?:string|void)\s+'+c.group(1)+r'\s*\(',t)
        if a=='null': continue
        if d: res+=re.findall(r'(?:return\s+|\b\w+\s*=\s*)"(\w+)"',body(t,d.end())) or [None]
        else: res+=expand(a,t,own,depth) or [None]
    return None if None in res else res
def fmt(t):  # string.Format("a{0}b", x) (or String.Format) as "a"+x+"b"
    i=0
    while True:
        m=re.compile(r'[Ss]tring\.Format\s*\(\s*"([^"]*)"\s*,').search(t,i)
        if not m: return t
        j=m.end(); d=1; args=['']
        while d and j<len(t):
            c=t[j]
            if c=='"':
                k=re.compile(r'"(?:[^"\\]|\\.)*"').match(t,j); args[-1]+=k.group(); j=k.end(); continue
            d+=(c in '([{')-(c in ')]}')
            if c==',' and d==1: args.append('')
            elif d: args[-1]+=c
            j+=1
        args=[a.strip() for a in args]
        out='"'+re.sub(r'\{(\d+)\}',lambda k: '"+'+(args[int(k.group(1))] if int(k.group(1))<len(args) else 'X')+'+"',m.group(1))+'"'
        t=t[:m.start()]+out+t[j:]; i=m.start()+1
def interp(m):  # $"a{x}b" as "a"+x+"b"
    return '"'+re.sub(r'\{([^{}:]*)\}',lambda k: '"+'+k.group(1)+'+"',m.group(1))+'"'
for f in list(text):
    text[f]=fmt(text[f])
    text[f]=re.sub(r'\$"((?:[^"\\]|\\.)*)"',interp,text[f])
def proxy_paths(args,t,own):  # the node paths (window name first) a proxy's path arguments (or their array) can take in file t
    args=re.sub(r'^\s*new\s+string\s*\[\s*\]\s*\{(.*)\}\s*$',r'\1',args,flags=re.S); parts=argparts(args)
    if not parts: return []
    s=''
    multi=',' in args
    for k,v in parts:
        piece = own if k=='N' else (v if k=='L' else '\x00')
        if piece is None: piece='\x00'
        s += ('.' if multi and s else '')+piece
    s=s.replace('.@','@').replace('@.','@')
    return [[c for c in re.split(r'[.@]',s) if c] for s in ([s] if '\x00' not in s else [] if multi else expand(args,t,own) or [])]  # a variable part: the names it is given in the file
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
    calls=[(m.group(1),m.group(2)) for m in re.finditer(r'(?:Create|GetNamedItem)\s*<\s*(?:[\w.]+\.)?(\w+)\s*>\s*\(([^;]*?)\)\s*[;.)=]',t)]
    for m in re.finditer(r'new\s+LoadedGroupController\s*\(([^;]*?)\)\s*;',t):  # its switch path, then its label path
        a=[x.strip() for x in re.findall(r'(?:[^,()]|\([^()]*\))+',m.group(1))]
        calls+=list(zip(('SwitchProxy','LabelProxy'),a[2:4]))
    for ptype,args in calls:
        typ=PT.get(ptype)
        if not typ: continue
        for comps in proxy_paths(args,t,own):
            if len(comps)>1: add(comps[0],comps[1:],typ)
    for m in re.finditer(r'(?:GetItem|GetDefaultItem)\s*<\s*(?:[\w.]+\.)?(\w+)\s*>\s*\((?:[^,()]*,)?\s*\$?"([\w.]+)"\s*\)',t):
        typ=PT.get(m.group(1))
        if typ: additem('MessengerListItem' if 'MessengerFrontend' in f else 'ListItem',m.group(2).split('.'),typ); item_names[own].update(m.group(2).split('.'))
    if own:  # the names the event handlers compare (placed after the run-time paths, where a name is not yet in the window)
        for sw in re.finditer(r'switch\s*\(\s*[\w.]*(?i:SourceName)\s*\)\s*\{',t):
            named.extend((own,c.group(1),'Button',False) for c in re.finditer(r'case\s+\(?"(\w+)"\)?\s*:',body(t,sw.start())))
        for m in re.finditer(r'(?i:SourceName)\s*==\s*"(\w+)"|case\s+\(?"((?:btn|chc|txt|sld)\w*)"\)?\s*:|Source(?:Path|Name)\.Contains\(\s*"(\.?[a-z]{2,4}[A-Z]\w*\.?)"\s*\)',t):
            n=(m.group(1) or m.group(2) or m.group(3)).strip('.')  # ".grpHeal." names a whole part, "btnBuy" any name holding it
            named.append((own,n,'Bitmap' if n.startswith(('bmp','img')) else 'Label' if n.startswith('lbl') else inter(n) if m.group(3) else 'Button',bool(m.group(3)) and not re.fullmatch(r'\..*\.',m.group(3))))
        # a ChoiceChanged handler's names are choices, and so are the toggles (nodes with a swtStates) of its window
        for h in re.finditer(r'EventHandlers\[\s*(?:[\w.]+\.)?EventType\.ChoiceChanged\s*\]\s*=\s*(\w+)\s*;',t):
            toggles.add(own)
            for d in re.finditer(r'void\s+'+h.group(1)+r'\s*\(',t):
                named.extend((own,m.group(1) or m.group(2),'Choice',False) for m in re.finditer(r'(?i:SourceName)\s*==\s*"(\w+)"|Source(?:Path|Name)\.Contains\(\s*"\.?(\w+)\.?"\s*\)',body(t,d.end())))
        # a ControlClicked handler that acts without reading the event's source or data (a button's tag) takes a tap anywhere on its window
        for h in re.finditer(r'EventHandlers\[\s*(?:[\w.]+\.)?EventType\.ControlClicked\s*\]\s*=\s*(\w+)\s*;',t):
            if any(re.search(r'\w',b[1:-1]) and not re.search(r'Source|\.Data\b',b) for b in [body(t,d.end()) for d in re.finditer(r'void\s+'+h.group(1)+r'\s*\(',t)]): whole.add(own)
        # a switch's children that the code shows by name: a literal, or the literals a variable is given in the file
        for m in re.finditer(r'(\w+)\.SetCurrentIndexByChildName\(\s*((?:"\w+"|[^;+"])*?)\s*\)\s*;',t):
            c=[x for x in re.finditer(r'\b'+m.group(1)+r'\s*=\s*\w+\.Create\s*<\s*(?:[\w.]+\.)?SwitchProxy\s*>\s*\(([^;]*?)\)\s*;',t[:m.start()])]
            path=''.join(own if k=='N' else (v if k=='L' else '\x00') for k,v in argparts(c[-1].group(1))) if c else '\x00'
            for n in re.findall(r'"(\w+)"',m.group(2)) or expand(m.group(2),t,own) or []:
                if '\x00' not in path and n: children.append([x for x in re.split(r'[.@]',path) if x]+[n])
        # a handler that reads the Nth part of the source path (SourcePath.Split('.')[N]) for a source named X: the nodes
        # named X... sit at that depth, each holding its X
        for m in re.finditer(r'(?i:SourceName)\s*==\s*"(\w+)"\s*\)\s*\{[^;]*SourcePath\.Split\(\s*\'\.\'\s*\)\s*\[\s*(\d+)\s*\]',t):
            depth.add((own,m.group(1),int(m.group(2))))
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
        if i+1<len(comps): additem('MessengerListItem' if 'Messenger' in win else 'ListItem',comps[i+1:],typ); item_names[win].update(comps[i+1:]); put(list_items[comps[i-1]],comps[i+1:],typ)
        else: list_roots[comps[i-1]]=typ  # the row itself (a tab bar's tab is a button)
        add(win,comps[1:i],'ListBox' if comps[i-1].startswith('lst') or comps[i-1].startswith('List') else inter(comps[i-1]))
    else: add(win,comps[1:],typ)
for line in open(os.path.join(HERE,'templates_runtime.txt')):
    if line.startswith('#') or not line.strip(): continue
    path,typ=line.split()
    place([c for c in re.split(r'[.@]',path) if c],typ)
for comps in resource_labels:  # NUIHelper.SetResourceLabelState: the nodes it sets under the path it is given
    comps=[('*' if i and comps[i-1].startswith(('lst','List')) else c) for i,c in enumerate(comps)]
    for n,k in (('lblAmount','Label'),('swtState','Switch'),('swtStateIcon','Switch'),('swtIconsResourceIcon','Switch')): place(comps+[n],k)
for comps in children: place(comps,'Group')
# The item templates the code names (ListBoxChild, s_UsedUITemplates), each with ListItem's nodes; and the messenger's:
# its channel lists' rows are the MessengerChannelListItem the channel list's tap handler compares, the other lists' MessengerListItem.
used={l for t in text.values() for m in re.finditer(r'new\s+(?:Magma\.NUI\.)?ListBoxChild\s*\(([^,]*),|s_UsedUITemplates\s*=\s*new\s+string\s*\[\s*\]\s*\{([^}]*)\}',t) for l in re.findall(r'"(\w+)"',m.group(1) or m.group(2))}
messenger_items={'vlbChannelListBox':'MessengerChannelListItem'}
# Rows tapped as a whole: the messenger's channel rows, and TabButton's tabs (TabBar reads the tab id from the source name).
tap_items={m:'MessengerListItem' for m in messenger_items.values()}
def has(win,n,sub=False): return any(n in k[-1] if sub else k[-1]==n for k in nodes[byname[win]]) or n in used or n in messenger_items.values()  # an item template's root is no window node
named+=[(w,p[-2],'Choice',False) for w in toggles for p in nodes[byname[w]] if len(p)>1 and p[-1]=='swtStates']
for win,n,k,sub in sorted(named,key=lambda x: x[2]=='Choice'):  # sub: the path need only contain the name
    if k=='Choice':  # a choice the code already reaches under a path keeps its place
        for p in [p for p in nodes[byname[win]] if p[-1]==n] or [(n,)]: nodes[byname[win]][p]='Choice'
    elif n!=win and not has(win,n,sub) and not any(n in i if sub else n==i for i in item_names[win]): add(win,[n],k)
for d in nodes.values():  # a lone top-level button or virtual list whose name the window also holds deeper is the one the code reaches there (a row's; a list in a group)
    for p in [p for p in d if len(p)==1 and d[p] in ('Button','VirtualListBox') and not any(q[0]==p[0] and len(q)>1 for q in d) and any(q[-1]==p[0] and len(q)>1 for q in d)]:
        d.update({q:d[p] for q in d if q[-1]==p[0] and d[p]=='VirtualListBox'}); del d[p]
for win,x,depth_n in depth:
    d=nodes[byname[win]]
    for k in sorted({p[0] for p in d if p[0].startswith(x) and p[0]!=x}):
        chain=tuple('grp'+k[3:]+str(i) for i in range(1,depth_n))
        for p in [p for p in d if p[0]==k]: d[chain+p]=d.pop(p)
        for i in range(len(chain)): d[chain[:i+1]]='Group'
        d[chain+(k,)]='Group'; d[chain+(k,x)]='Button'
    if not any(p[0]==x and len(p)>1 for p in d): d.pop((x,),None)
# A switch shows one child (Switch.VisibleChildren; the code picks it by index or by child name): the nodes the code
# shows through a switch stand under it, found four ways. A branch (if, else, case) that sets a switch's index
# (sw.CurrentIndex = K, or c ? K1 : K2) and then fills nodes: they are its child K (each of the Ks). A switch whose index
# is a tab id: the window's numbered lists (lstShopItems0, 1, ...) are its children by number. A switch whose children
# the code names (SetCurrentIndexByChildName) ending with an enum member (grpTabSound, ETab.Sound): the nodes the code
# reaches only in that member's branches (case E.X, if (v == E.X), and the methods only these call) are that child's.
# A choice by an enum member (v == E.M ? K1 : K2) between the window's buttons named after the switch and a variant
# (swtLeaderBoardButton: btnLeaderBoardGooglePlay, btnLeaderBoardGameCenter): the one whose variant is part of M is child K1, the others K2.
# Children the code has no name for are state0, state1, ... up to the highest index the code sets.
def masked(t):  # t with string literals and comments blanked (same length), so braces match
    return re.sub(r'"(?:[^"\\\n]|\\.)*"|\'(?:[^\'\\\n]|\\.)*\'|//[^\n]*|/\*.*?\*/|(?m:^[ \t]*#[^\n]*)',lambda m: m.group()[0]+' '*(len(m.group())-2)+m.group()[-1] if m.group()[0] in '"\'' else ' '*len(m.group()),t,flags=re.S)
def closer(u,b,o='{',c='}'):  # the bracket matching u[b]
    d=0
    for j in range(b,len(u)):
        d+=(u[j]==o)-(u[j]==c)
        if not d: return j
    return len(u)
def opener(u,i,o='{',c='}'):  # the unmatched bracket before i
    d=0
    for j in range(i-1,-1,-1):
        d+=(u[j]==c)-(u[j]==o)
        if d<0: return j
    return -1
def branch(u,i):  # (start, end) of the branch of an if, else or case that holds the statement at i (None: no branch)
    if u[:i].rstrip()[-1:] not in ('{','}',';',':'): return None  # the body of a braceless if
    b=opener(u,i); head=u[:b].rstrip()
    if re.search(r'\belse$|\b(?:case\b[^;{}]*|default\s*):$',head): return b+1,closer(u,b)
    if not head.endswith(')'): return None
    kw=re.search(r'(\w+)\s*$',head[:opener(head,len(head)-1,'(',')')])
    if kw and kw.group(1)=='if': return b+1,closer(u,b)
    if kw and kw.group(1)=='switch':  # a case section: from its label to the next label of this switch
        e=closer(u,b); level=lambda j: u[b:j].count('{')-u[b:j].count('}')==1
        labels=[m for m in re.finditer(r'\b(?:case\b[^;{}:]*|default\s*):',u[:e]) if m.start()>b and level(m.start())]
        return max((m.end() for m in labels if m.end()<=i),default=b+1),min((m.start() for m in labels if m.start()>i),default=e)
    return None
CREATE=r'(?:Create|GetNamedItem)\s*<\s*(?:[\w.]+\.)?(\w+)\s*>\s*\(([^;]*?)\)\s*[;.)=]|SetResourceLabelState\s*\(\s*\w+\s*,([^;,]*),'
def created(t,own,a,b):  # the node paths (without the window) that the proxies made in t[a:b] address
    out=[]
    for m in re.compile(CREATE).finditer(t,a,b):
        if m.group(3) or PT.get(m.group(1)): out+=[tuple(c[1:]) for c in proxy_paths(m.group(2) or m.group(3),t,own) if len(c)>1 and c[0]==own]
    return out
def words(n): return re.findall(r'[A-Z][a-z0-9]*',n)
def switch_path(t,own,var,i):
    c=list(re.finditer(r'\b'+var+r'\s*=\s*\w+\.Create\s*<\s*(?:[\w.]+\.)?SwitchProxy\s*>\s*\(([^;]*?)\)\s*;',t[:i]))
    p=c and [x for x in proxy_paths(c[-1].group(1),t,own) if len(x)>1 and x[0]==own]
    return tuple(p[0][1:]) if p and len(p)==1 else None
shown=collections.defaultdict(lambda: collections.defaultdict(set)); highest=collections.defaultdict(dict); lists={}; tabs=collections.defaultdict(list)
for f,t,own in [(f,t,o) for f,t in text.items() for o in (owners(file_cls[f]) if f in file_cls else [None]) if o in byname]:
    u=masked(t); sets=list(re.finditer(r'\b(\w+)\.(?:CurrentIndex\s*=\s*([^;]*)|SetCurrentIndexByChildName\s*\()',u))
    for n,m in enumerate(sets):
        sw=switch_path(t,own,m.group(1),m.start())
        if not sw: continue
        k=re.fullmatch(r'\s*(\d+)\s*|[^?]*\?\s*(\d+)\s*:\s*(\d+)\s*',m.group(2) or '')
        if not k:
            if m.group(2) and re.fullmatch(r'\s*\w*[Tt]ab\w*\s*',m.group(2)): lists[(own,sw)]=1
            continue
        ks={int(x) for x in k.groups() if x}
        highest[own][sw]=max(ks|{highest[own].get(sw,0)})
        c=k.group(2) and re.match(r'[^?]*==\s*[\w.]*\.(\w+)\s*\)?\s*\?',m.group(2))
        if c:  # a choice by an enum member: the window's buttons named after the switch (its name's first words) and a variant
            variants=collections.defaultdict(dict); d=nodes[byname[own]]
            for p in [p for p in d if len(p)==1 and d[p]=='Button']:
                w=words(p[0]); n=len(os.path.commonprefix([w,words(sw[-1])]))
                if n and w[n:]: variants[tuple(w[:n])][p]=''.join(w[n:])
            for vs in [vs for vs in variants.values() if any(v in c.group(1) for v in vs.values())]:
                for p,v in vs.items(): shown[own][p].add((sw,int(k.group(2 if v in c.group(1) else 3))))
        r=branch(u,m.start())
        # a choice of indices (c ? K1 : K2) counts only at the branch's start (after the switches' proxies)
        if r is None or len(ks)>1 and re.sub(r'SwitchProxy\s+\w+\s*=[^;]*;','',u[r[0]:m.start()]).strip(): continue
        # up to another switch's index set in this block, or its proxy made for that
        e=min([r[1]]+[min([x.start()]+[c.start() for c in re.finditer(r'\b'+x.group(1)+r'\s*=\s*\w+\.Create\b',u[:x.start()]) if c.start()>m.end()]) for x in sets[n+1:] if x.group(1)!=m.group(1) and opener(u,x.start())==opener(u,m.start())])
        for p in created(t,own,m.end(),e): shown[own][p].update((sw,x) for x in ks)
    for m in re.finditer(r'\b(\w+)\.SetCurrentIndexByChildName\(',u):
        sw=switch_path(t,own,m.group(1),m.start())
        if sw: tabs[own].append((sw,f))
def regions(u,x):  # the branches of enum member x: case E.x sections, if (v == E.x) blocks
    out=[]
    for m in re.finditer(r'\bcase\s+\w+\.'+x+r'\s*:|\bif\s*\(\s*[\w.]+\s*==\s*\w+\.'+x+r'\s*\)\s*\{',u):
        r=branch(u,m.end()+1) if m.group().startswith('case') else (m.end(),closer(u,m.end()-1))
        if r: out.append(r)
    return out
for own,l in tabs.items():
    d=nodes[byname[own]]
    for sw,f in l:
        t=text[f]; u=masked(t); where=collections.defaultdict(set)  # node -> the members whose branches reach it (None: outside them)
        kids={q[-1]:max((x for x in set(re.findall(r'\b\w+\.(\w+)\s*(?::|\))',u)) if q[-1].endswith(x)),key=len,default=None) for q in d if q[:-1]==sw}
        if None in kids.values() or len(set(kids.values()))<2: continue
        reg={x:regions(u,x) for x in kids.values()}
        while True:  # a method whose every call lies in one member's branches belongs to them
            grown=False
            for m in re.finditer(r'\b(?:void|bool|int|string)\s+(\w+)\s*\([^)]*\)\s*\{',u):
                calls=[c.start() for c in re.finditer(r'(?<![\w.])'+m.group(1)+r'\s*\(',u) if c.start()!=m.start(1)]
                for x,r in reg.items():
                    body=(m.end()-1,closer(u,m.end()-1))
                    if calls and body not in r and all(any(a<=c<b for a,b in r) for c in calls): r.append(body); grown=True
            if not grown: break
        for m in list(re.finditer(CREATE,t))+list(re.finditer(r'(?i:SourceName)\s*==\s*"(\w+)"|Source(?:Path|Name)\.Contains\(\s*"(\w+)"\s*\)',t)):
            ps=created(t,own,m.start(),m.end()) if m.re.pattern==CREATE else [(m.group(1) or m.group(2),)]
            for p in ps:
                where[p[0]].update([x for x,r in reg.items() if any(a<=m.start()<b for a,b in r)] or [None])
        for n,xs in where.items():
            if len(xs)==1 and None not in xs and (n,) in d:
                child=next(c for c,x in kids.items() if x in xs)
                shown[own][(n,)].add((sw,child))
def kid(d,sw,k,top):  # the name of switch sw's child k (the unnamed children are made up to its highest index)
    if isinstance(k,str): return k
    kids=[q[-1] for q in d if q[:-1]==sw]
    for i in range(len(kids),max(k,top)+1): d[sw+('state%d'%i,)]='Group'; kids.append('state%d'%i)
    return kids[k]
for own,sw in lists:
    d=nodes[byname[own]]; num=collections.defaultdict(dict)
    for q in d:
        m=re.fullmatch(r'(\w*?)(\d+)',q[0])
        if len(q)==1 and m and d[q] in ('ListBox','VirtualListBox'): num[m.group(1)][int(m.group(2))]=q[0]
    for l in [l for l in num.values() if len(l)>1 and sorted(l)==list(range(len(l)))]:
        if not any(q[:-1]==sw for q in d):
            for i in range(len(l)):
                for q in [q for q in d if q[0]==l[i]]: d[sw+q]=d.pop(q)
for own,m in shown.items():
    d=nodes[byname[own]]; renames=[]; tops=collections.defaultdict(set); guard={x for w,x,_ in depth if w==own}
    def loc(p):
        for a,b in renames:
            if p[:len(a)]==a: p=b+p[len(a):]
        return p
    for p,targets in m.items():
        for sw,k in targets:
            c=next((i for i,(a,b) in enumerate(zip(p,sw)) if a!=b),min(len(p),len(sw)))
            if c<len(sw) and c<len(p): tops[p[:c+1]].add((sw,k))
    def outer(sw,seen=()):  # the switches a switch stands under
        out=set()
        for o,_ in tops.get(sw[:1],()):
            if o not in seen: out|={o}|outer(o,seen+(o,))
        return out
    for top,targets in sorted(tops.items()):  # a node under two switches stands under the inner one
        targets={(sw,k) for sw,k in targets if not any(sw in outer(o) for o,_ in targets)}
        src=loc(top); sub=[q for q in d if q[:len(src)]==src]
        if len({sw for sw,_ in targets})>1 or not sub or any(x in q for q in sub for x in guard): continue
        sw=next(iter(targets))[0]
        if loc(sw)[:len(src)]==src: continue
        dst=[loc(sw)+(kid(d,loc(sw),k,highest[own].get(sw,0)),src[-1]) for _,k in sorted(targets,key=str)]
        for q in sub:
            ty=d.pop(q)
            for x in dst: d[x+q[len(src):]]=ty
        renames.append((src,dst[0]))
moved={g for t in text.values() for g in re.findall(r'(?:GroupProxy>\(\s*(?:""\+)?Name ?\+ ?"\.(grp\w+)|ButtonProxy>\(\s*Name ?\+ ?"\.(Button))@"\s*\);\s*\w+\.TranslationX',t) for g in g if g}
for p in tmpl:  # a window's one top-level group (or a marker's Button) that the code moves (TranslationX) is the window's content: the window's other nodes go in it
    d=nodes[p]; g=[q[0] for q in d if len(q)==1 and q[0] in moved]
    if len(g)==1:
        for q in [q for q in d if q[0]!=g[0]]: d[(g[0],)+q]=d.pop(q)
for p in [byname[w] for w in whole if w in byname]:  # a window tapped as a whole that holds no control: its nodes stand in one button, in a group that flows them
    d=nodes[p]; b=('btn'+os.path.basename(p),'grp'+os.path.basename(p))
    if not any(ty in CONTROLS for ty in d.values()):
        for q in list(d): d[b+q]=d.pop(q)
        d[b[:1]]='Button'; d[b]='Group'
for d in list(items.values())+list(list_items.values()):  # a row's top-level button or group whose name the row holds deeper is that one, with its children
    for p in [p for p in d if len(p)==1 and d[p] in ('Button','Group') and any(q[-1]==p[0] and len(q)>1 for q in d)]:
        q=min((q for q in d if q[-1]==p[0] and len(q)>1),key=len)
        for r in [r for r in list(d) if r[0]==p[0]]: t=d.pop(r); d.setdefault(q[:-1]+r,t)
def order(d):  # by name, but a switch's children in the order the code names them (a choice steps through them in order)
    idx={p:i for i,p in enumerate(d)}
    return sorted(d.items(),key=lambda kv: tuple((idx[kv[0][:i+1]],'') if i and d.get(kv[0][:i])=='Switch' else (0,kv[0][i]) for i in range(len(kv[0]))))
def choice_ref(d,path,ty):  # a Choice names the switch it toggles: its state switch (swtStates where it has one beside others)
    sw=sorted(p for p,t in d.items() if t=='Switch' and p[:len(path)]==path and len(p)>len(path))
    return '='+min(sw,key=lambda p: (p[-1]!='swtStates',len(p),p))[-1] if ty=='Choice' and sw else ''
with open(os.path.join(HERE,'templates.txt'),'w') as o:
    o.write('# GUI/**/*.raw.nui: one block per template; each line: <indent by depth> <NodeKind> <name> (the nodes the window code looks up)\n')
    for p in sorted(tmpl):
        o.write(p+'.raw.nui'+(' Window Opening' if p in OPENING else '')+'\n')
        for path,ty in order(nodes[p]):
            # Messenger lists take their theme's item; a game list box none, so each item takes the template its
            # ListBoxChild names; a game virtual list one that SwitchToGame keeps loaded.
            ref='='+messenger_items.get(path[-1],'MessengerListItem') if ty in ('VirtualListBox','ListBox') and 'Messenger' in p else ('=ButtonLabel' if ty=='VirtualListBox' else '')
            ty,_,r=ty.partition('=')  # Window=Open: a window inside another that the code never opens, shown with it
            o.write('  '*len(path)+ty+' '+path[-1]+(ref or choice_ref(nodes[p],path,ty) or r and '='+r)+'\n')
    for it,d in items.items():
        o.write('GUI/Themes/'+it+'.raw.nui Group\n')
        for path,ty in order(d):
            o.write('  '*len(path)+ty+' '+path[-1]+choice_ref(d,path,ty)+'\n')
    # A row template of a ListBoxChild takes the row nodes recorded for the lists its files' paths name, or whose row buttons
    # its files' paths name (a card class given its list's path); one without (and ButtonLabel, the virtual lists' row) the
    # nodes of every row. A template named in a variable (string s = "X") is its file's, whose class the file that makes it
    # (new Class() passes its list path.
    for n in sorted(used-set(tap_items)):
        d={}; roots=set()
        own=[f for f,t in text.items() if re.search(r'ListBoxChild\s*\(\s*"'+n+'"',t)]
        var=[f for f,t in text.items() if re.search(r'\bstring\s+\w+\s*=\s*"'+n+r'"\s*;[^}]*new\s+ListBoxChild\s*\(',t)]
        for t in [text[f] for f in own+var]+[t for t in text.values() for f in var for c in re.findall(r'\bclass\s+(\w+)',text[f]) if 'new '+c+'(' in t]:
            if n!='ButtonLabel':
                for l in list_items:
                    if re.search(r'"(?:[^"\n]*[.@])?'+l+r'\b[^"\n]*"',t) or any(ty=='Button' and re.search(r'(?:"[^"\n]*@|\+\s*")'+q[-1]+r'"',t) for q,ty in list_items[l].items()): d.update(list_items[l]); roots.add(list_roots.get(l,'Group'))
        o.write('GUI/Themes/'+n+'.raw.nui '+(roots.pop() if len(roots)==1 else 'Group')+('' if d else '=ListItem')+'\n')  # the kind its lists' rows agree on
        for path,ty in order(d): o.write('  '*len(path)+ty+' '+path[-1]+'\n')
    for n in sorted(tap_items):  # a row tapped as a whole: the item's nodes but its controls, which would take the tap
        o.write('GUI/Themes/'+n+'.raw.nui Button\n')
        d=items[tap_items[n]]
        for path,ty in order(d):
            if not any(d[path[:i+1]] in CONTROLS for i in range(len(path))): o.write('  '*len(path)+ty+' '+path[-1]+'\n')
# loca_tags.txt: every literal tag the code passes to Localization.(Dynamic)Translate(Format) or translates with the string extension "tag".Translate(Format)()
tags=sorted({m.group(1) or m.group(2) for t in text.values() for m in re.finditer(r'Localization\.(?:Dynamic)?Translate(?:Format)?\s*\(\s*"([^"]+)"|"([^"]+)"\.Translate(?:Format)?\s*\(',t)}|{'World','premium_small','premium_large','StarterPackA','StarterPackB','Messenger_OpenNpcBaseLinkMessage_Outpost'})  # and the default region filter, which reaches Translate in a variable, the shop catalog's display name tags, and the outpost link's text (its tag ends in the camp type)
open(os.path.join(HERE,'loca_tags.txt'),'w').write('\n'.join(tags)+'\n')
