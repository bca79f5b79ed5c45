-- Tables, sequences and views that the jobs and the library read and write, in their plainest form.

-- Library: Ldcommon.getsetupparameters, checklockstatus
CREATE TABLE setupparameters (firmnumber varchar(10), financialyear varchar(9), fromdate date, todate date);
CREATE TABLE modulelock (firmnumber varchar(10), modulecode varchar(2), lockdate date);

-- Library: LdAddon.getBenmaster, getSettlementmaster, getslipbook
CREATE TABLE benmaster (benficiaryid varchar(16), benficiaryaccno varchar(16), dpnumber varchar(16), applicantid varchar(16), active numeric(1));
CREATE TABLE settlementmaster (firmnumber varchar(10), exchangecode varchar(10), booktypecode varchar(10), settlementno numeric);
CREATE SCHEMA rscorporation;
CREATE TABLE rscorporation.sfs_exchangebook (expcode varchar(10), character varchar(10), exchange_pctyear varchar(10),
    exchange_pctexchangecode numeric, lastupdateno numeric NOT NULL, lastdot numeric NOT NULL, lastupdatedot numeric, lastupdatedon varchar(20));

-- Library: Ldmasters.getdpmaster, getSeriesmaster
CREATE TABLE sett_dp (dpid varchar(16), boid varchar(16), dpname varchar(100), address1 varchar(100), address2 varchar(100),
    address3 varchar(100), city varchar(50), pin varchar(10), tel varchar(20), fax varchar(20), emailid varchar(100),
    contactperson varchar(100), designation varchar(50), usertype varchar(10), usercode varchar(20), bankname varchar(100),
    bankbranch varchar(100), dpbankbacnum varchar(30), ifsccode varchar(20), micrcode varchar(20), dpperbankname varchar(100),
    bankcrd varchar(30), bankatm varchar(30), bankcustid varchar(30), bankaddress varchar(200), bankemailid varchar(100),
    dptaxid varchar(30), dpitapan varchar(20), bankphone varchar(20), typeofaccount varchar(10), cmbpid varchar(16));
CREATE TABLE seriesmst (code varchar(10), series_code varchar(10), authorise numeric, datelock varchar(1), lockmonth numeric, lockdate date);

-- poatobenSms
CREATE TABLE dpdpminformation (firmnumber varchar(10), financialyear varchar(9), acctcode varchar(20), conname varchar(100),
    custodyacctid varchar(20), idmobile varchar(20), isactive numeric(1), accounttableid numeric(3) NOT NULL);

-- poatobenmarginshortfall (schema <gcCmpprefix>_trn)
CREATE SCHEMA poa_trn;
CREATE TABLE poa_trn.trnpoatobenmarginmsf (firmnumber varchar(10), rundate date, updatetype char(1), customerid varchar(20),
    acctcode varchar(20), uploadid numeric, shortfall numeric, stockvalue numeric);
CREATE TABLE poa_trn.trnpoatobeninstrolimit (firmnumber varchar(10), rundate date, updatetype char(1), customerid varchar(20),
    accountcode varchar(20), uploadid numeric, yiuploadid numeric, instructedvalue numeric);

-- setPoastkupdate (schema Firm<gcFirmnumber>, here firm 001)
CREATE SCHEMA firm001;
CREATE TABLE firm001.files (id varchar(10), rmtrl varchar(10), rmtrlmatch varchar(10), sugpoapct numeric(18,2),
    sugpoaamt numeric(18,2), sugpoaupdt date, sugpoarmid1 varchar(10));

-- setOFSstatusupdate
CREATE SCHEMA intlive;
CREATE TABLE intlive.poasetup (firmnumber varchar(10), subinstructionid varchar(10), poaregnumb varchar(10), poanumb varchar(10),
    ofsauth varchar(12), ofsposted varchar(2), ofsauthdate date, ofsposteddate date, poaoutsobl numeric(18,2), poastatus varchar(30));
