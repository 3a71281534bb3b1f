#!/bin/bash
# Plays Ixmelix's callback receiver (DataReceiver.svc/Response, not in the code): writes a result file <img_uid>.txt
# (key TAB value) for each uid the batches recorded: those of R001's cardid_list.txt into work/response/A001/R001/, those
# of each shared file's ixmelixid_list.txt into work/out/meishidata/<ScannedProfile name>/.
cd "$(dirname "$0")"
results() {
  mkdir -p "$2"
  while IFS=$'\t' read -r n uid; do
    n=${n#$'\xef\xbb\xbf'}; uid=${uid%$'\r'}
    printf 'lastname\t山田\nfirstname\t太郎%s\ncompany\t山田商事\naddress1\t東京都千代田区\naddress2\t丸の内1-1\nhand_written_date\t2024-04-01\n' "$n" > "$2/$uid.txt"
    echo "$2/$uid.txt"
  done < "$1"
}
list=work/data/hotprofile/A001/R001/cardid_list.txt
[ -f $list ] && results $list work/response/A001/R001
for list in work/out/idlist/*/*/ixmelixid_list.txt; do
  [ -f "$list" ] && results "$list" "work/out/meishidata/$(basename "$(dirname "$(dirname "$list")")")"
done
exit 0
