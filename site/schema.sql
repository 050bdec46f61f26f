-- The site's database on PostgreSQL: the tables and views the components read and write, the number
-- sequences, the workflow tables, and the stored procedures as functions. getdate(), len(), + on strings and
-- date + days stand in for the SQL Server forms the statements use.
create function getdate() returns timestamp language sql as 'select localtimestamp';
create function len(text) returns int language sql immutable as 'select length(rtrim($1))';
create function tsql_concat(text, text) returns text language sql immutable as 'select $1 || $2';
create operator + (leftarg = text, rightarg = text, function = tsql_concat);
create function tsql_adddays(timestamp, numeric) returns timestamp language sql immutable as 'select $1 + $2 * interval ''1 day''';
create function tsql_subdays(timestamp, numeric) returns timestamp language sql immutable as 'select $1 - $2 * interval ''1 day''';
create operator + (leftarg = timestamp, rightarg = numeric, function = tsql_adddays);
create operator - (leftarg = timestamp, rightarg = numeric, function = tsql_subdays);
-- '' as SQL Server reads it: the stand-in sends an empty string as tsql_empty, which is 1900-01-01 as a datetime,
-- 0 as an int and '' as a string.
create type tsql_empty as enum ('');
create cast (tsql_empty as text) with inout as implicit;
create cast (tsql_empty as varchar) with inout as implicit;
create function tsql_empty_timestamp(tsql_empty) returns timestamp language sql immutable as 'select timestamp ''1900-01-01''';
create function tsql_empty_int(tsql_empty) returns int language sql immutable as 'select 0';
create cast (tsql_empty as timestamp) with function tsql_empty_timestamp(tsql_empty) as assignment;
create cast (tsql_empty as int) with function tsql_empty_int(tsql_empty) as assignment;

-- base data, system tables
create table asyuser (userno varchar primary key, lname varchar);
create table acmbacase (cmno varchar primary key, cmname varchar, docount int default 0, endcount int default 0);
create table acmbabusie (busino varchar primary key, businame varchar);
create table aacbasecur (curcode varchar primary key);
create table aaccur (curcode varchar primary key, curname varchar, exrate numeric);
create table asylang (module varchar, tagid varchar, tagtext varchar, primary key (module, tagid));
create table asyseqno (seqkey varchar primary key, prefix varchar, lastdate date, lastno int default 0);
create table asyflow (funcno varchar, kind varchar, stepno varchar, primary key (funcno, kind, stepno));
create table asyalert (refno varchar, funcno varchar, reffld varchar, dotype varchar, refby varchar, refcreateby varchar, remark varchar);

-- CM documents, their lines and BOM
create table acmcmdoh (danno varchar primary key, cmno varchar, mendcontent varchar, doby varchar, deptno varchar,
    dayqty numeric default 0, precost numeric default 0, cmgoal varchar, ifsucceed int default 0, chkdt varchar default '',
    remark varchar, classreg varchar, risk numeric default 0, createby varchar, createdt timestamp default localtimestamp,
    lasteditby varchar, lasteditdt timestamp, dook int default 0);
create table acmcmdoi (seqno uuid primary key default gen_random_uuid(), danno varchar, partno varchar, partdesc varchar,
    sizes varchar, sortno numeric default 0, cpartno varchar, usage varchar, qty numeric default 0, shrate numeric default 0,
    unit varchar, unitrate numeric default 0, curcode varchar, exrate numeric default 0, routetype varchar default '',
    batproddays numeric default 0, leaddays numeric default 0, puprice numeric default 0, price numeric default 0,
    proddays numeric default 0, dayqty numeric default 0, vendno varchar, shiptono varchar, remark varchar, createby varchar,
    createdt timestamp default localtimestamp, lasteditby varchar, lasteditdt timestamp, plugno varchar,
    persum numeric default 0, fysum numeric default 0, devsum numeric default 0, othsum numeric default 0,
    difflag numeric default 0, risk varchar, account varchar, yydt timestamp, fidt timestamp, cost numeric default 0,
    dantype int default 0, userno varchar, bomkey varchar, havebom int default 0);
create table acmcmbom (like acmcmdoi including all, oseqno varchar);
create table acmcmdohist (danno varchar, dotype varchar, doby varchar, dodt timestamp, remark varchar);
create view acmcmdoh_v as
    select h.*, c.cmname, c.docount, c.endcount from acmcmdoh h left join acmbacase c on c.cmno = h.cmno;
create view acmcmdoi_v as select i.*, u.lname as username from acmcmdoi i left join asyuser u on u.userno = i.userno;
create view acmcmbom_v as select b.*, u.lname as username from acmcmbom b left join asyuser u on u.userno = b.userno;
-- the parts without a BOM of their own, lines and BOM rows alike
create view acmcmbomtobat_v as
    select d.*, null::varchar as oseqno, 0 as ifapsset from acmcmdoi d where havebom = 0
    union all select b.*, 0 from acmcmbom b where havebom = 0;

-- end cases
create table acmendcaseh (endno varchar primary key, cmno varchar, dodays varchar, casefile1 varchar, casefile2 varchar,
    docost numeric default 0, remarks varchar, dodt timestamp, doby varchar, ifsucceed int default 0, createby varchar,
    createdt timestamp default localtimestamp, lasteditby varchar, lasteditdt timestamp, dook int default 0);
create table acmendcasei (seqno uuid primary key default gen_random_uuid(), endno varchar, sortno numeric default 0,
    pers_no varchar, summary varchar, result varchar, remark varchar, createby varchar,
    createdt timestamp default localtimestamp, lasteditby varchar, lasteditdt timestamp);
create table acmendcasehist (endno varchar, dotype varchar, doby varchar, dodt timestamp, remark varchar);

-- affairs
create table acmaffairh (danno varchar primary key, dodt timestamp, doby varchar, remark varchar, orefno varchar,
    createby varchar, createdt timestamp default localtimestamp, lasteditby varchar, lasteditdt timestamp, dook int default 0);
create table acmaffairi (seqno uuid primary key default gen_random_uuid(), danno varchar, cmno varchar, busino varchar,
    sortno numeric default 0, predate timestamp, remark varchar, orefno varchar, oseqno varchar, result varchar,
    difflag varchar, pcost numeric default 0, createby varchar, createdt timestamp default localtimestamp,
    lasteditby varchar, lasteditdt timestamp, finished int default 0, findate timestamp);
create table acmaffairhist (danno varchar, dotype varchar, doby varchar, dodt timestamp, remark varchar);

-- notices
create table acmtellh (acmtellno varchar primary key, deptno varchar, cmno varchar, dodt timestamp, duedt timestamp,
    doby varchar, remark varchar, note1 varchar, note2 varchar, dook int default 0);
create table acmtelli (seqno uuid primary key default gen_random_uuid(), acmtellno varchar, osortno numeric default 0,
    sortno numeric default 0, busino varchar, cmno varchar, finishtime timestamp, duetime timestamp, orefno varchar,
    oseqno uuid, remark varchar, result varchar, fcost numeric default 0);
create table acmtellhist (acmtellno varchar, dotype varchar, doby varchar, dodt timestamp, remark varchar);
create view acmtellh_v as select h.*, c.cmname from acmtellh h left join acmbacase c on c.cmno = h.cmno;
create view acmtelli_v as
    select i.*, a.finished, a.findate from acmtelli i left join acmaffairi a on a.seqno = i.oseqno;

-- purchase orders, production orders, material requisitions
create table apupurh (puno varchar primary key, tranfrom varchar, dodt timestamp, duedt timestamp, doby varchar,
    curcode varchar, excrate numeric, vendno varchar, psum numeric, ptax numeric, ptot numeric, osum numeric,
    otax numeric, otot numeric, pufrom int, remarks varchar, createby varchar, createdt timestamp default localtimestamp);
create table apupuri (seqno uuid primary key default gen_random_uuid(), puno varchar, sortno numeric, cpartno varchar,
    partdesc varchar, qty numeric, price numeric, psum numeric, duedate timestamp, orefno varchar, oseqno varchar,
    remark varchar);
create table apdprodh (pdno varchar primary key, tranfrom varchar, dodt timestamp, doby varchar, curcode varchar,
    excrate numeric, vendno varchar, psum numeric, ptax numeric, ptot numeric, osum numeric, otax numeric, otot numeric,
    otaxchg int, remarks varchar, createby varchar, createdt timestamp default localtimestamp);
create table apdprodi (seqno uuid primary key default gen_random_uuid(), pdno varchar, sortno numeric, cpartno varchar,
    partdesc varchar, qty numeric, price numeric, psum numeric, sdate varchar, orefno varchar, oseqno varchar,
    remark varchar);
create table apdreqmath (reqmat_no varchar primary key, doby varchar, dodt timestamp, createby varchar,
    lasteditby varchar, reqtype varchar);
create table apdreqmati (reqmat_no varchar, partno varchar, partdesc varchar, ppartno varchar, batno varchar,
    reqqty numeric, oprice numeric, curcode varchar, exrate numeric, unit varchar, unitrate numeric, shiptono varchar,
    vendno varchar, duedt timestamp, odno varchar, oseqno varchar, routetype varchar, remark varchar, createby varchar,
    createdt timestamp, lasteditby varchar, lasteditdt timestamp, puprice numeric, tranfrom varchar, sdate varchar,
    tranref varchar, dayqty numeric, persum numeric, fysum numeric, devsum numeric, othsum numeric,
    odreqseqno varchar, ifapsset int, sizes varchar);

-- AcmcmBom_sp(danno, cmno, type): the rows a CM document generates from. Type 1: its lines, for affairs per
-- responsible user; 2: the parts bought (routetype '$'), for purchase orders; 3: the parts made ('#'), for
-- production orders; 0: every part without a BOM.
create function acmcmbom_sp(p_danno varchar, p_cmno varchar, p_type varchar)
returns table (danno varchar, cmno varchar, seqno uuid, oseqno varchar, pers_no varchar, userno varchar, busino varchar,
    predate timestamp, remark varchar, result varchar, difflag varchar, pcost numeric, createby varchar,
    lasteditby varchar, chkd varchar, editmode varchar, curcode varchar, exrate numeric, vendno varchar,
    cpartno varchar, partdesc varchar, qty numeric, price numeric, unit varchar, psum numeric, yydt timestamp,
    dayqty int, duedate timestamp, sdate varchar)
language sql as $$
    select l.danno, p_cmno, l.seqno, '{' || l.seqno || '}', coalesce(l.userno, ''), coalesce(l.userno, ''), '', l.fidt,
        l.remark, '', l.difflag::varchar, l.cost, l.createby, l.createby, '1', '1', coalesce(l.curcode, ''), l.exrate,
        coalesce(l.vendno, ''), l.cpartno, l.partdesc, l.qty, l.price, l.unit, l.qty * l.price, l.yydt,
        l.dayqty::int, l.yydt + l.dayqty - 1, to_char(l.yydt, 'YYYY-MM-DD')
    from (select d.*, null::varchar, 0, '1' as kind from acmcmdoi d
          union all select v.*, case v.routetype when '$' then '2' when '#' then '3' else '0' end
          from acmcmbomtobat_v v) l
    where l.danno = p_danno and (l.kind = p_type or p_type = '0' and l.kind <> '1')
    order by l.bomkey
$$;

-- acmcmdoopenbom_sp(danno, openbom, userno, replace): copies the BOM of document openbom into danno, each row
-- under the row of danno that has its parent's key; replace drops danno's BOM first. Returns the rows copied.
create function acmcmdoopenbom_sp(p_danno varchar, p_openbom varchar, p_userno varchar, p_replace boolean)
returns int language plpgsql as $$
declare
    r acmcmbom;
    parent uuid;
    n int := 0;
begin
    if p_replace then
        delete from acmcmbom where danno = p_danno;
    end if;
    for r in select * from acmcmbom where danno = p_openbom order by length(bomkey), bomkey loop
        select t.seqno into parent from (select seqno, danno, bomkey from acmcmdoi
            union all select seqno, danno, bomkey from acmcmbom) t
        where t.danno = p_danno and t.bomkey = regexp_replace(r.bomkey, '-[^-]*$', '');
        continue when parent is null or exists (select 1 from acmcmbom where danno = p_danno and bomkey = r.bomkey);
        r.seqno := gen_random_uuid();
        r.danno := p_danno;
        r.oseqno := '{' || parent || '}';
        r.createby := p_userno;
        r.lasteditby := p_userno;
        r.createdt := localtimestamp;
        insert into acmcmbom select r.*;
        update acmcmdoi set havebom = 1 where seqno = parent;
        update acmcmbom set havebom = 1 where seqno = parent;
        n := n + 1;
    end loop;
    return n;
end
$$;

-- AcmCount_sp(cmno): recounts a case's CM documents and confirmed end cases. Returns the documents.
create function acmcount_sp(p_cmno varchar) returns int language sql as $$
    update acmbacase set docount = (select count(*) from acmcmdoh where cmno = p_cmno),
        endcount = (select count(*) from acmendcaseh where cmno = p_cmno and dook = 1)
    where cmno = p_cmno;
    select docount from acmbacase where cmno = p_cmno;
$$;

insert into asyseqno (seqkey, prefix) values ('CMDANNO', 'CM'), ('ENDCAS', 'EC'), ('AFFAIR', 'AF'), ('CMTELL', 'CT'),
    ('reqmat_no', 'RM'), ('PUNO', 'PU'), ('PDNO', 'PD');
insert into asyuser values ('U01', 'Lin'), ('U02', 'Wang');
insert into acmbacase (cmno, cmname) values ('C01', 'Gearbox change');
insert into acmbabusie values ('B01', 'Drawing review');
insert into aacbasecur values ('CNY');
insert into aaccur values ('CNY', 'Renminbi', 1), ('USD', 'US dollar', 7.1);
-- the pages' labels; the affairs go through a one-step approval flow
insert into asylang values ('CM', 'acmBAbusieEdit', 'Business item'), ('CM', 'acmBAcase', 'Case'),
    ('CM', 'acmCMdoedit', 'CM document'), ('CM', 'acmCMdoeditONE', 'CM document, single form'),
    ('CM', 'acmEndCaseEdit', 'End case'), ('CM', 'acmStatusList', 'CM status'), ('CM', 'acmaffairedit', 'Affair'),
    ('CM', 'acmaffairList', 'Affairs'), ('CM', 'busino', 'Business no.'), ('CM', 'cmno', 'Case no.'),
    ('CM', 'cmname', 'Case name'), ('CM', 'danno', 'Document no.'),
    ('CM', 'mendcontent', 'Change content'), ('CM', 'deptno', 'Department'), ('CM', 'endno', 'End case no.'),
    ('CM', 'curcode', 'Currency'), ('CM', 'flowstep', 'Flow step'), ('CM', 'docount', 'Documents'),
    ('CM', 'endcount', 'End cases'), ('CM', 'dodt', 'Date'), ('CM', 'doby', 'By'), ('CM', 'remark', 'Remark');
insert into asyflow values ('CM_CM_AFFAIR', 'm', '1');
